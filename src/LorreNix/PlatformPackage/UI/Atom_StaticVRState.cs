/*
 * Mirrors the motion-platform state panel for the static force plate. It reads StaticVR_Manager
 * each frame to show one of three indicators and to show the retry button only when usage is
 * optional.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace LorreNix.PlatformPackage.UI
{
	public class Atom_StaticVRState : MonoBehaviour
	{
		public GameObject Connected;
		public GameObject Searching;
		public GameObject Disconnected;
		public Button RetryButton;

		void Start()
		{
			RetryButton.onClick = new Button.ButtonClickedEvent();
			RetryButton.onClick.AddListener(() => { RestartResearch(); });

			Update();
		}

		void Update()
		{
			Connected.SetActive(StaticVR_Manager.GetState() == State.Running);
			Searching.SetActive(StaticVR_Manager.GetState() == State.Searching || StaticVR_Manager.GetState() == State.ConnectionLost);
			// Shows Disconnected for every state other than Running, Searching or ConnectionLost.
			Disconnected.SetActive(!Connected.activeSelf && !Searching.activeSelf);
			RetryButton.gameObject.SetActive(StaticVR_Manager.Instance.usage == Usage.Optionnal);
		}

		public void RestartResearch()
		{
			StaticVR_Manager.RestartResearch();
		}
	}
}
