/*
 * Status panel for the MotionVRPlus surge actuator. When that device is configured, each frame it
 * shows one of Connected, Searching or Disconnected based on the actuator's state, plus a retry
 * button that calls MotionVR_Manager.RestartResearch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage.UI
{
    public class Atom_MotionVRPlusState : MonoBehaviour
    {
        public GameObject Connected;
        public GameObject Searching;
        public GameObject Disconnected;
        public Button RetryButton;

        // Start is called before the first frame update
        void Start()
        {
            RetryButton.onClick = new Button.ButtonClickedEvent();
            RetryButton.onClick.AddListener(() =>
            {
                RestartResearch();
            });
            Update();
        }

        // Update is called once per frame
        void Update()
        {
            // Skipped unless MotionVRPlus is configured; the cast below relies on this check.
            if (PlatformsConfiguration.Singleton.dynamicPlatformDevice == DynamicPlatformDevice.MotionVRPlus) {
                var motionVRPlus = (DynamicPlatformDevice_MotionVRPlus)MotionVR_Manager.CurrentDynamicPlatformDevice;
                Connected.SetActive(motionVRPlus.GetSurgeActuatorState() == State.Running);
                // A lost connection counts as searching.
                Searching.SetActive(motionVRPlus.GetSurgeActuatorState() == State.Searching || motionVRPlus.GetSurgeActuatorState() == State.ConnectionLost);
                // Reads the two flags just set, so it must stay after them; any other actuator
                // state shows Disconnected.
                Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf);
                // Retry is offered only when surge usage is Optionnal, and RestartResearch acts
                // only when the whole platform is Disconnected or Disabled.
                RetryButton.gameObject.SetActive(MotionVR_Manager.Instance.usage_surge == Usage.Optionnal);
            }
        }

        public void RestartResearch()
        {
            MotionVR_Manager.RestartResearch();
        }

    }
}
