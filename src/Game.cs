/*
 * Runs the session clock and ends the session. While isPlaying is set, Update adds frame time,
 * shows remaining time for a timed session or elapsed time otherwise, and with automatic inversion
 * on, reverses rotation each time the interval passes while driving a progress bar.
 * CloseApplication, reached by timeout, Escape or the Close button, detaches the camera-bound
 * object, then either collects a mark before quitting when gp.lock exists or returns to the Menu
 * scene. On quit in the Exercice scene with gp.lock present, the output file is refreshed.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class Game : MonoBehaviour
{
    public bool isPlaying;
    float elapsedTimePlaying;
    float elapsedTimeSinceLastInversion;

    public static Game instance;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    private void Start()
    {
        isPlaying = false;
        elapsedTimePlaying = 0;
        elapsedTimeSinceLastInversion = 0;

        // UI setup runs only in the Exercice scene because it reaches UIManagerExercice.
        if (SceneManager.GetActiveScene().name == "Exercice")
        {
            //DISPLAY THE CHRONO AND THE GHOST CHRONO IN THE UI
            if (Variables.instance.SessionIsTimed)
            {
                UIManagerExercice.instance.SetTimeText(Variables.instance.SessionDuration - elapsedTimePlaying);
            }
            else
            {
                UIManagerExercice.instance.SetTimeText(elapsedTimePlaying);
            }
            UIManagerExercice.instance.SetElapsedTimeGhostText(elapsedTimePlaying);
        }
    }

    void Update()
    {

        if (isPlaying)
        {

            elapsedTimePlaying += Time.deltaTime;

            if (Variables.instance.SessionIsTimed)
            {
                // CloseApplication clears isPlaying, so this fires once; the text below still
                // updates this frame and can show a small negative, e.g. 60 - 60.02 = -0.02.
                if (elapsedTimePlaying >= Variables.instance.SessionDuration)
                {
                    //When the chrono reaches 0
                    CloseApplication();
                }
                UIManagerExercice.instance.SetTimeText(Variables.instance.SessionDuration - elapsedTimePlaying);
            }
            else
            {
                UIManagerExercice.instance.SetTimeText(elapsedTimePlaying);
            }

            UIManagerExercice.instance.SetElapsedTimeGhostText(elapsedTimePlaying);

            if (Variables.instance.AutomaticInversionIsEnabled)
            {
                elapsedTimeSinceLastInversion += Time.deltaTime;

                // The counter resets to 0 instead of keeping the overshoot, so the feedback value
                // runs from 0 to at most about 1 before each inversion.
                if (elapsedTimeSinceLastInversion >= Variables.instance.AutomaticInversionInterval)
                {
                    //When the inversion interval is reached
                    RotationManager.instance.ReverseSpeed();
                    elapsedTimeSinceLastInversion = 0;
                }
                UIManagerExercice.instance.SetInversionIntervalFeedback(elapsedTimeSinceLastInversion / Variables.instance.AutomaticInversionInterval);
            }
            else if (elapsedTimeSinceLastInversion != 0)
            {
                //Reset the feedback bar
                elapsedTimeSinceLastInversion = 0;
                UIManagerExercice.instance.SetInversionIntervalFeedback(0);
            }
        }

        //Close the application when pressing Escape
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseApplication();
        }
    }
    /*Function called by a UnityEvent of the Close button in the UI*/
    public void CloseApplication()
    {
        Asservissement.instance.DisableAsservissement();
        isPlaying = false;
        if (File.Exists(Application.dataPath + "/../gp.lock"))
        {
            // A second close while the marking popup shows saves the mark and quits; the first
            // close shows the end popup, focuses the mark field and blocks InputManager's
            // controls.
            if (UIManagerExercice.instance.MarkingPopup.gameObject.activeSelf) {
                UIManagerExercice.instance.AddMarkToOutput();
                ForceQuit();
            }
            else
            {
                UIManagerExercice.instance.DisplayEndPopUp(true);
                UIManagerExercice.instance.MarkingInputfield.Select();
                InputManager.enableInputs = false;
            }
        }
        else
        {
            SceneManager.LoadScene("Menu");
        }
    }

    public void ForceQuit() {
        Debug.Log("Call Application.Quit()");
        // Re-enabling inputs leaves controls working if the application keeps running, as in the
        // editor, where Application.Quit is ignored.
        InputManager.enableInputs = true;
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        if (File.Exists(Application.dataPath + "/../gp.lock"))
        {
            if (SceneManager.GetActiveScene().name == "Exercice")
            {
                try
                {
                    // If no handler is found or the refresh fails, the exception is only logged
                    // and quitting goes on.
                    FindObjectOfType<CommunicationManagerHandler>().RefreshOutputFile();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
