/*
 * Binds the motion-platform settings panel to the static MotionVR_Manager state in both
 * directions. Start replaces each control's events with handlers that push user edits into the
 * manager, and Update then rewrites every toggle, slider and label from the manager each frame, so
 * the manager remains the single source of truth. Update also moves a cursor to the current roll
 * and pitch. It redraws a closed curve whose four quadrants are scaled by the platform device's
 * directional factors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace LorreNix.PlatformPackage.UI
{
	public class Atom_MotionVRSettings : MonoBehaviour
	{
		public RectTransform Cursor;
		public UILineRenderer AllFactorsFeedback;

		public Text RearText;
		public Slider RearSlider;

		public Text FrontText;
		public Slider FrontSlider;

		public Text LeftText;
		public Slider LeftSlider;

		public Text RightText;
		public Slider RightSlider;

		public Text BottomText;
		public Slider BottomSlider;

		public Text TopText;
		public Slider TopSlider;

		public Toggle ManualControlToggle;
		public Toggle FlexibleModeToggle;

		void Start()
		{
			// Assigning a new event object discards any listeners wired in the Inspector, so only
			// the handler added here runs.
			ManualControlToggle.onValueChanged = new Toggle.ToggleEvent();
			ManualControlToggle.onValueChanged.AddListener((bool value) => { ToggleManualControl(value); });

			// Unlike the other controls, this event object is kept, and RemoveAllListeners only
			// drops listeners added from script, so persistent Inspector listeners still fire.
			FlexibleModeToggle.onValueChanged.RemoveAllListeners();
			FlexibleModeToggle.onValueChanged.AddListener((bool value) => { ToggleFlexibleMode(value); });

			RearSlider.onValueChanged = new Slider.SliderEvent();
			RearSlider.onValueChanged.AddListener((float value) => { SetRearFactor(value); });

			FrontSlider.onValueChanged = new Slider.SliderEvent();
			FrontSlider.onValueChanged.AddListener((float value) => { SetFrontFactor(value); });

			LeftSlider.onValueChanged = new Slider.SliderEvent();
			LeftSlider.onValueChanged.AddListener((float value) => { SetLeftFactor(value); });

			RightSlider.onValueChanged = new Slider.SliderEvent();
			RightSlider.onValueChanged.AddListener((float value) => { SetRightFactor(value); });

			BottomSlider.onValueChanged = new Slider.SliderEvent();
			BottomSlider.onValueChanged.AddListener((float value) => { SetBottomFactor(value); });

			TopSlider.onValueChanged = new Slider.SliderEvent();
			TopSlider.onValueChanged.AddListener((float value) => { SetTopFactor(value); });

			// Update runs once here so the controls show the manager's values before the first
			// frame is drawn.
			Update();
		}

		void Update()
		{
			// Maps roll and pitch from -1..1 to anchor space 0..1, for example roll 0.5 and pitch
			// -1 give (0.75, 0). Setting both anchors to the same point pins the cursor there.
			Cursor.anchorMin = Cursor.anchorMax = (new Vector2(MotionVR_Manager.GetCurrentModifiers().Roll, MotionVR_Manager.GetCurrentModifiers().Pitch) + Vector2.one) * 0.5f;

			// 64 points give an angular step of 360/63, about 5.7 degrees.
			MotionVRFactorsFeedback(AllFactorsFeedback, 64);

			// Writing isOn and value each frame raises onValueChanged only when they differ. The
			// handler then writes the manager's own value back, which the != guards turn into a
			// no-op.
			ManualControlToggle.isOn = MotionVR_Manager.ManualControlEnabled;
			FlexibleModeToggle.isOn = MotionVR_Manager.FlexibleModeEnabled;

			// Factors are shown as whole percentages, so 0.754 reads as "75%".
			RearText.text = TranslateText.GetTranslation("Rear", "Arrière") + " " + (MotionVR_Manager.FactorRear * 100.0f).ToString("F0") + "%";
			RearSlider.value = MotionVR_Manager.FactorRear;
			FrontText.text = TranslateText.GetTranslation("Front", "Avant") + " " + (MotionVR_Manager.FactorFront * 100.0f).ToString("F0") + "%";
			FrontSlider.value = MotionVR_Manager.FactorFront;
			LeftText.text = TranslateText.GetTranslation("Left", "Gauche") + " " + (MotionVR_Manager.FactorLeft * 100.0f).ToString("F0") + "%";
			LeftSlider.value = MotionVR_Manager.FactorLeft;
			RightText.text = TranslateText.GetTranslation("Right", "Droite") + " " + (MotionVR_Manager.FactorRight * 100.0f).ToString("F0") + "%";
			RightSlider.value = MotionVR_Manager.FactorRight;
			BottomText.text = TranslateText.GetTranslation("Bottom", "Bas") + " " + (MotionVR_Manager.FactorBottom * 100.0f).ToString("F0") + "%";
			BottomSlider.value = MotionVR_Manager.FactorBottom;
			TopText.text = TranslateText.GetTranslation("Top", "Haut") + " " + (MotionVR_Manager.FactorTop * 100.0f).ToString("F0") + "%";
			TopSlider.value = MotionVR_Manager.FactorTop;
		}

		/// <summary>
		/// Builds a unit circle whose right, left, front and rear halves are scaled by the current
		/// dynamic platform device's factors, then maps it into the line renderer's 0..1 space.
		/// </summary>
		private void MotionVRFactorsFeedback(UILineRenderer lineRenderer, int pointsCount = 100)
		{
			float angle;
			float x;
			float y;
			Vector2[] points = new Vector2[pointsCount];
			for (int i = 0; i < pointsCount; i++)
			{
				// Dividing by pointsCount - 1 makes the last angle exactly 360, so the last point
				// coincides with the first and the curve closes.
				angle = (i * 360.0f) / (pointsCount - 1.0f);

				// Angles strictly between 90 and 270 point left and use FactorLeft. At exactly 90
				// or 270 the cosine is zero, so the choice there does not matter.
				x = Mathf.Cos(angle * Mathf.Deg2Rad) * ((angle > 90.0f && angle < 270.0f) ? MotionVR_Manager.CurrentDynamicPlatformDevice.FactorLeft : MotionVR_Manager.CurrentDynamicPlatformDevice.FactorRight);
				// Angles strictly between 0 and 180 point up and use FactorFront, and the rest use
				// FactorRear. The sine is zero at both boundaries.
				y = Mathf.Sin(angle * Mathf.Deg2Rad) * ((angle > 0.0f && angle < 180.0f) ? MotionVR_Manager.CurrentDynamicPlatformDevice.FactorFront : MotionVR_Manager.CurrentDynamicPlatformDevice.FactorRear);

				// At angle 0 with FactorRight 0.5, (0.5, 0) maps to (0.75, 0.5).
				points[i] = (new Vector2(x, y) + Vector2.one) / 2.0f;
			}
			lineRenderer.Points = points;
		}

		/// <summary>
		/// Each setter writes to the manager only when the value differs, so the per-frame echo
		/// from Update does not cause redundant assignments.
		/// </summary>
		public void ToggleManualControl(bool value)
		{
			if (MotionVR_Manager.ManualControlEnabled != value)
			{
				MotionVR_Manager.ManualControlEnabled = value;
			}
		}

		public void ToggleFlexibleMode(bool value)
		{
			if (MotionVR_Manager.FlexibleModeEnabled != value)
			{
				MotionVR_Manager.FlexibleModeEnabled = value;
			}
		}

		public void SetRearFactor(float value)
		{
			if (MotionVR_Manager.FactorRear != value)
			{
				MotionVR_Manager.FactorRear = value;
			}
		}

		public void SetFrontFactor(float value)
		{
			if (MotionVR_Manager.FactorFront != value)
			{
				MotionVR_Manager.FactorFront = value;
			}
		}

		public void SetLeftFactor(float value)
		{
			if (MotionVR_Manager.FactorLeft != value)
			{
				MotionVR_Manager.FactorLeft = value;
			}
		}

		public void SetRightFactor(float value)
		{
			if (MotionVR_Manager.FactorRight != value)
			{
				MotionVR_Manager.FactorRight = value;
			}
		}

		public void SetBottomFactor(float value)
		{
			if (MotionVR_Manager.FactorBottom != value)
			{
				MotionVR_Manager.FactorBottom = value;
			}
		}

		public void SetTopFactor(float value)
		{
			if (MotionVR_Manager.FactorTop != value)
			{
				MotionVR_Manager.FactorTop = value;
			}
		}
	}
}
