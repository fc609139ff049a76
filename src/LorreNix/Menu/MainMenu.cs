using UnityEngine;
using UnityEngine.SceneManagement;

namespace LorreNix.Menu
{
    /// <summary>
    /// The menu scene's main object. The settings chosen on the menu are already in Variables,
    /// which survives the scene change.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        // Shown to the user and used to name the update notice's lock file.
        public string softwareVersion;

        /*Function called by a UnityEvent of the Start button in the UI*/
        public void StartExercice()
        {
            SceneManager.LoadScene("Exercice");
        }
    }
}
