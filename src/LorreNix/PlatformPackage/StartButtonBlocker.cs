/*
 * Covers the start button with a blocker panel until the motion platform is usable. At start it
 * copies the button's anchors, position and size onto its own RectTransform, then every frame
 * shows either its first child or the button.
 */
using UnityEngine;

namespace LorreNix.PlatformPackage {
    public class StartButtonBlocker : MonoBehaviour {
        public GameObject startButton;


        private void Start() {
            if (startButton) {
                RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
                RectTransform startButtonRect = startButton.GetComponent<RectTransform>();

                rectTransform.anchorMin = startButtonRect.anchorMin;
                rectTransform.anchorMax = startButtonRect.anchorMax;
                rectTransform.anchoredPosition = startButtonRect.anchoredPosition;
                rectTransform.sizeDelta = startButtonRect.sizeDelta;
            }

            // Applies the visibility once before the first frame so neither object appears in the
            // wrong state.
            Update();
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, usage Disabled always shows the button, Needed
        /// shows it only in Running, and any other usage shows it unless the platform is
        /// initialising.
        /// </summary>
        private void Update() {
            //start button will be visible only if MotionVR has been found and initialized (or if it is not needed)
            var motionVrVisible = MotionVR_Manager.Instance.usage == Usage.Disabled
            || MotionVR_Manager.Instance.usage == Usage.Needed
                                  && MotionVR_Manager.GetState() == State.Running
            || MotionVR_Manager.Instance.usage != Usage.Needed
                                  && MotionVR_Manager.GetState() != State.Initialization;

            transform.GetChild(0).gameObject.SetActive(motionVrVisible == false);

            if (startButton) {
                startButton.SetActive(motionVrVisible);
            }
        }
    }
}
