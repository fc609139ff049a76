/*
 * Drives the side panel. It slides the main panel in and out with a short coroutine and shows each
 * device block and sub-panel every frame based on the device managers' usage and connection state.
 * The open state is toggled only after an animation finishes, and a second click during a slide is
 * ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LorreNix.PlatformPackage;

namespace LorreNix.PlatformPackage.UI
{
	public class UIManager : MonoBehaviour
	{
		public GameObject SubPanel;
		public GameObject StaticVRBlock;
		public GameObject MotionVRBlock;
		public GameObject MotionVRPlusBlock;
		public GameObject AnalysisBlock;
		public GameObject SubPanel_StaticVRBlock;
		public GameObject SubPanel_MotionVRBlock;
		public GameObject SubPanel_AnalysisBlock;
		public Button OpenCloseButton;
		public RectTransform ButtonArrowImage;
		public RectTransform mainPanelRectTransform;
		/// <summary>
		/// Read by Start for the initial placement and by the coroutine for the slide direction. It
		/// flips only after a slide completes.
		/// </summary>
		public bool isOpened = false;
		/// <summary>
		/// Holds the running slide coroutine, and stays null when no slide is running.
		/// </summary>
		private Coroutine _moving;

		void Start()
		{
			OpenCloseButton.onClick = new Button.ButtonClickedEvent();
			OpenCloseButton.onClick.AddListener(() =>
			{
				TriggerOpenClose();
			});
			// An x offset of 512 places the panel in its closed position, and 0 places it open.
			mainPanelRectTransform.anchoredPosition = new Vector2(isOpened ? 0 : 512, 0);
			ButtonArrowImage.localEulerAngles = new Vector3(0, 0, isOpened ? 0 : 180);

			Update();
		}

		private void TriggerOpenClose()
		{
			// A click while a slide runs is dropped rather than queued, so two slides never move
			// the panel at once.
			if (_moving == null)
			{
				_moving = StartCoroutine(_TriggerOpenClose());
			}
		}

		IEnumerator _TriggerOpenClose()
		{
			float time = 0.0f;
			float duration = 0.2f;
			// The arrow flips immediately to show the state the panel is heading to.
			ButtonArrowImage.localEulerAngles = new Vector3(0, 0, isOpened ? 180 : 0);
			while (time < duration)
			{
				time += Time.deltaTime;
				// The final frame can push time past the duration, but Mathf.Lerp clamps its
				// factor to 1, so the panel still ends exactly at 0 or 512.
				float coef = time / duration;
				if (isOpened)
				{
					mainPanelRectTransform.anchoredPosition = new Vector2(Mathf.Lerp(0.0f, 512.0f, coef), 0);
				}
				else
				{
					mainPanelRectTransform.anchoredPosition = new Vector2(Mathf.Lerp(512.0f, 0.0f, coef), 0);
				}
				yield return new WaitForEndOfFrame();
			}
			isOpened = !isOpened;

			_moving = null;
		}

		void Update()
		{
			bool showStaticVRBlock = StaticVR_Manager.Instance.usage != Usage.Never;
			// A device sub-panel appears once the device is found or while it is being searched
			// for, and never when its usage is Never.
			bool showStaticVRSubPanel = showStaticVRBlock && (StaticVR_Manager.IsFound() || StaticVR_Manager.GetState() == State.Searching);
			
			bool showMotionVRBlock = MotionVR_Manager.Instance.usage != Usage.Never;
			bool showMotionVRSubPanel = showMotionVRBlock && (MotionVR_Manager.IsFound() || MotionVR_Manager.GetState() == State.Searching);

			bool showMotionVRPlusBlock = MotionVR_Manager.Instance.usage_surge != Usage.Never;

			bool showAnalysisBlock = true;
			// The analysis sub-panel needs at least one device sub-panel to be visible.
			bool showAnalysisSubPanel = showStaticVRSubPanel || showMotionVRSubPanel;

			if (StaticVRBlock)
				StaticVRBlock.SetActive(showStaticVRBlock);
			if (SubPanel_StaticVRBlock)
				SubPanel_StaticVRBlock.SetActive(showStaticVRSubPanel);
			if (MotionVRBlock)
				MotionVRBlock.SetActive(showMotionVRBlock);
			if (SubPanel_MotionVRBlock)
				SubPanel_MotionVRBlock.SetActive(showMotionVRSubPanel);
			if (MotionVRPlusBlock)
				MotionVRPlusBlock.SetActive(showMotionVRPlusBlock);
			if (AnalysisBlock)
				AnalysisBlock.SetActive(showAnalysisBlock);
			if (SubPanel_AnalysisBlock)
				SubPanel_AnalysisBlock.SetActive(showAnalysisSubPanel);

			// The parent sub-panel is shown whenever any child sub-panel is visible.
			SubPanel.SetActive(showStaticVRSubPanel || showMotionVRSubPanel || showAnalysisSubPanel);
		}
	}
}
