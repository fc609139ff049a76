/*
 * Binds a sensitivity slider to StaticVR_Manager's sensitivity, expressed as a percentage. User
 * edits are clamped and written to the manager, and Update rewrites the slider and label from the
 * manager every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace LorreNix.PlatformPackage.UI
{
	public class Atom_StaticVRSettings : MonoBehaviour
	{
		public Text SensitivityText;
		public Slider Sensitivity;

		void Start()
		{
			Sensitivity.onValueChanged = new Slider.SliderEvent();
			// The slider works in percent. For example, 150 sets 1.5, while 5 is clamped up to 0.1
			// and anything above 300 is clamped down to 3.0.
			Sensitivity.onValueChanged.AddListener((float value) => { SetSensitivityValue(Mathf.Clamp(value / 100.0f, 0.1f, 3.0f)); });
			Sensitivity.wholeNumbers = true;
			Update();
		}

		void Update()
		{
			SensitivityText.text = TranslateText.GetTranslation("Sensitivity: ", "Sensibilité : ") + (StaticVR_Manager.Instance.sensitivity * 100.0f).ToString("F2") + "%";
			// Rewriting the slider each frame echoes through the listener, and the != guard in
			// SetSensitivityValue makes that echo a no-op.
			Sensitivity.value = StaticVR_Manager.Instance.sensitivity * 100.0f;
		}

		public void SetSensitivityValue(float value)
		{
			if (StaticVR_Manager.Instance.sensitivity != value)
			{
				StaticVR_Manager.Instance.sensitivity = value;
			}
		}
	}
}
