/*
 * Keeps one instance of this component alive across scene loads and, at start, makes the game
 * window windowed at the current screen size, moves it to the top-left corner, then asks Windows
 * to show it in a given state. All window calls go through user32 functions imported here, acting
 * on the handle from GetActiveWindow.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;


public class ApplyFullscreen : MonoBehaviour
{


    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            // DontDestroyOnLoad keeps the whole GameObject across scene loads, while a later
            // duplicate removes only its own component.
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }


    private void Start()
    {
        int activeWindow = GetActiveWindow();
        

        int w = Screen.width;
        int h = Screen.height;
        
        Screen.SetResolution(w, h, false);
        MoveWindow(activeWindow, 0, 0, w, h, 1); // move active window and resize    
        ShowWindowAsync(activeWindow, 3);
    }

    #region attributes
    public const int WM_SIZE = 0x0005;
    public const int SIZE_MAXIMIZED = 2;
    
    public static ApplyFullscreen _instance;

    [DllImport("user32.dll")]
    public static extern int SendMessage(int hWnd, uint Msg, long wParam, long lParam);
    [DllImport("user32.dll")]
    private static extern int GetActiveWindow();
    [DllImport("user32.dll")]
    private static extern int MoveWindow(int hwnd, int x, int y, int nWidth, int nHeight, int bRepaint);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongA")]
    private static extern int SetWindowLong(int hwnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(int hWnd, int nCmdShow);
    #endregion
}
