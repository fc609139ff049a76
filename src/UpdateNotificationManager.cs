/*
 * Shows the notification popup once per software version. On the first run no lock file named
 * after MainMenu.softwareVersion exists, so the popup is shown and that empty file is written;
 * later runs find the file and hide the popup.
 */
using UnityEngine;
using LorreNix.Menu;

public class UpdateNotificationManager : MonoBehaviour
{
    public GameObject NotificationPopUp;
    public MainMenu MainMenu;
    string NotificationLockPath;

    // Start is called before the first frame update
    void Start()
    {
        if (MainMenu == null)
        {
            Debug.LogError("MainMenu GameObject was not linked", this.gameObject);
        }
        // The /../ puts the lock file beside the data folder, not inside it.
        NotificationLockPath = Application.dataPath + @"/../" + MainMenu.softwareVersion + ".lock";

        if (System.IO.File.Exists(NotificationLockPath))
        {
            NotificationPopUp.SetActive(false);
        }
        else
        {
            NotificationPopUp.SetActive(true);
            System.IO.File.WriteAllText(NotificationLockPath, "");
        }
    }

}
