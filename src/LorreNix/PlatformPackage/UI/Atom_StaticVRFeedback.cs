/*
 * Shows live force-plate feedback from StaticVR_Manager: a weight label refreshed twice a second
 * and a centre-of-gravity cursor. Two-plate devices also get per-plate cursors. In the editor
 * outside play mode it only restyles the text and background for the dark-mode setting, so the
 * look can be previewed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage.UI
{
	/// <summary>
	/// Makes Start and Update run in the editor as well, so every device call is guarded by
	/// Application.isPlaying.
	/// </summary>
	[ExecuteInEditMode]
	public class Atom_StaticVRFeedback : MonoBehaviour
	{
		public bool darkMode = true;

		public Text WeightText;
		public RectTransform cursorLeft;
		public RectTransform cursorRight;
		public RectTransform cursorGlobal;
		public Button TareButton;
		public Image Background;

		/// <summary>
		/// Starts at DateTime's default, so the first play-mode Update passes the 0.5 s check and
		/// writes the weight at once.
		/// </summary>
		DateTime _lastUpdate;

		void Start()
		{
			if (Application.isPlaying)
			{
				TareButton.onClick = new Button.ButtonClickedEvent();
				TareButton.onClick.AddListener(() => { Tare(); });

				Update();
			}

			// Text color in function of dark mode
			WeightText.color = darkMode ? new Color(1.0f, 1.0f, 1.0f) : new Color(64 / 255.0f, 64 / 255.0f, 66 / 255.0f);

			// Background color in function of dark mode
			Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1.0f, 1.0f, 1.0f);
		}

		void Update()
		{
			if (Application.isPlaying)
			{
				// Update weight text
				TimeSpan timeSpan = (DateTime.Now - _lastUpdate);
				// Refreshes the weight text at most every half second, which keeps the label
				// readable while the cursors update every frame.
				if (timeSpan.TotalSeconds > 0.5)
				{
					WeightText.text = TranslateText.GetTranslation("Weight: ", "Poids : ") + (StaticVR_Manager.GetWeight()).ToString("F2") + " Kg";
					_lastUpdate = DateTime.Now;
				}

				// Update center of gravity cursor
				cursorGlobal.anchorMin = cursorGlobal.anchorMax = (StaticVR_Manager.ClampCoG(StaticVR_Manager.GetCoG()) + Vector2.one) * 0.5f;

				// Update center of gravity cursors on left and right platforms.
				if (PlatformsConfiguration.Singleton.forcePlateDevice == ForcePlateDevice.KPAD || PlatformsConfiguration.Singleton.forcePlateDevice == ForcePlateDevice.MotionVRPlates)
				{
					cursorLeft.gameObject.SetActive(true);
					cursorRight.gameObject.SetActive(true);
					cursorLeft.anchorMin = cursorLeft.anchorMax = (StaticVR_Manager.ClampCoG(((ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetLeftPlatformCoG()) + Vector2.one) * 0.5f;
					cursorRight.anchorMin = cursorRight.anchorMax = (StaticVR_Manager.ClampCoG(((ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetRightPlatformCoG()) + Vector2.one) * 0.5f;
				}
				else
				{
					cursorLeft.gameObject.SetActive(false);
					cursorRight.gameObject.SetActive(false);
				}
			}
			else
			{
				// Refresh all colors when not in play mode
				WeightText.color = darkMode ? new Color(1.0f, 1.0f, 1.0f) : new Color(64 / 255.0f, 64 / 255.0f, 66 / 255.0f);
				// In edit mode the light background is drawn at half opacity, whereas Start sets
				// it fully opaque.
				Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1.0f, 1.0f, 1.0f, 0.5f);
			}
		}

		public void Tare()
		{
			StaticVR_Manager.Tare();
		}
	}
}
