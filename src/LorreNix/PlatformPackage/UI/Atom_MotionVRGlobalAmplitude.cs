/*
 * Slider and preset buttons for the platform's global amplitude. In play mode the slider writes
 * all factors at once through MotionVR_Manager.FactorGlobal, while the presets start the device's
 * preset transition. Each frame the text, slider and lock state are refreshed from the manager. In
 * the editor it only applies the dark or light colour scheme to the text and handle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage.UI
{
    [ExecuteInEditMode]
    public class Atom_MotionVRGlobalAmplitude : MonoBehaviour
    {
        public Text AmplitudeText;
        public Slider Amplitude;
        public Button[] Presets;
        public bool darkMode = true;

        private Transform handleLightMode;
        // Start is called before the first frame update
        void Start()
        {
            if (Application.isPlaying)
            {
                // The new event drops Inspector listeners, so the slider then drives only
                // ForceAmplitude.
                Amplitude.onValueChanged = new Slider.SliderEvent();
                Amplitude.onValueChanged.AddListener((value) =>
                {
                    ForceAmplitude(value);
                });
                for (int i = 0; i < Presets.Length; i++)
                {
                    // Copies i so each lambda keeps its own index instead of the loop's final
                    // value.
                    int k = i;
                    Presets[i].onClick = new Button.ButtonClickedEvent();
                    Presets[i].onClick.AddListener(() =>
                    {
                        Debug.Log("Press button " + k + " : " + (k * 0.25f));
                        // Preset k gives k × 0.25: button 0 is 0, button 2 is 0.5, button 4 is 1,
                        // and any later button is clamped to 1.
                        SetAmplitude(Mathf.Clamp01(k * 0.25f));
                    });
                }
                Update();
            }


            AmplitudeText.color = (darkMode) ? new Color(1f, 1f, 1f) : new Color(0.2509804f, 0.2509804f, 0.2588235f);
            if (handleLightMode == null)
                handleLightMode = Amplitude.transform.Find("Handle Slide Area/Handle/HandleLightMode");
            handleLightMode.gameObject.SetActive(!darkMode);
        }

        // Update is called once per frame
        void Update()
        {
            if (Application.isPlaying)
            {
                // Shows FactorGlobal as a whole percentage: 0.75 reads as 75%.
                AmplitudeText.text = TranslateText.GetTranslation("Global: ", "Global : ") + ((MotionVR_Manager.FactorGlobal * 100).ToString("F0")) + "%";
                // Setting the slider raises onValueChanged, which calls ForceAmplitude; its
                // equality check keeps that echo from writing the factors again.
                Amplitude.value = MotionVR_Manager.FactorGlobal;
                // The slider and presets are locked while a preset transition runs.
                Amplitude.interactable = !MotionVR_Manager.IsPresetCoroutineRunning();
                foreach (var button in Presets)
                {
                    button.interactable = !MotionVR_Manager.IsPresetCoroutineRunning();
                }
            }
            else
            {
                AmplitudeText.color = (darkMode) ? new Color(1f, 1f, 1f) : new Color(0.2509804f, 0.2509804f, 0.2588235f);
                if (handleLightMode == null)
                    handleLightMode = Amplitude.transform.Find("Handle Slide Area/Handle/HandleLightMode");
                handleLightMode.gameObject.SetActive(!darkMode);
            }
        }

        public void ForceAmplitude(float value)
        {
            if (MotionVR_Manager.FactorGlobal != value)
            {
                MotionVR_Manager.FactorGlobal = value;
            }
        }

        public void SetAmplitude(float value)
        {
            if (MotionVR_Manager.FactorGlobal != value)
            {
                MotionVR_Manager.SetFactorPreset(value);
            }
        }
    }
}
