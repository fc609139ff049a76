/*
 * Recording controls: Start and Stop buttons call Analysis_Manager. Each frame only the button
 * matching the current recording state is shown, while a feedback object blinks during recording.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage.UI
{
    public class Atom_Analysis : MonoBehaviour
    {
        public Button StartButton;
        public Button StopButton;
        public GameObject RecordingFeedback;

        // Start is called before the first frame update
        void Start()
        {
            // Replacing the click event discards listeners assigned in the Inspector, so these
            // buttons do only what is wired here.
            StartButton.onClick = new Button.ButtonClickedEvent();
            StartButton.onClick.AddListener(() =>
            {
                StartRecording();
            });
            StopButton.onClick = new Button.ButtonClickedEvent();
            StopButton.onClick.AddListener(() =>
            {
                StopRecording();
            });
            Update();
        }

        // Update is called once per frame
        void Update()
        {
            StartButton.gameObject.SetActive(!Analysis_Manager.Instance.recording);
            StopButton.gameObject.SetActive(Analysis_Manager.Instance.recording);
            // Blinks on a two-second cycle: visible when Time.time % 2 exceeds 0.5, so at 3.2 s it
            // shows and at 4.3 s it hides.
            RecordingFeedback.SetActive(Analysis_Manager.Instance.recording && (Time.time % 2) > 0.5f);
        }

        public void StartRecording()
        {
            Analysis_Manager.StartRecording();
        }

        public void StopRecording()
        {
            Analysis_Manager.StopRecording();
        }
    }
}
