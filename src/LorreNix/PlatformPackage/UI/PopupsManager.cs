/*
 * Shows or hides warning popups every frame based on device-manager state. These cover a tare
 * problem, missing required devices, emergency stop and platform moves to the rest or park
 * position. Every popup field is optional, and an unassigned one is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage.UI
{
	public class PopupsManager : MonoBehaviour
	{
		public GameObject TareIssue;
		public GameObject ConnectionIssueStaticVR;
		public GameObject ConnectionIssueMotionVR;
		public GameObject ConnectionIssueMotionVRPlus;
		public GameObject EmergencyStop;
		public GameObject MovetoRestPosition;
		public GameObject MovetoParkPosition;
		public Text WeightLabel;

		void Start()
		{
			// Hides all popups at start so none flash before the first Update decides their state.
			if (TareIssue) TareIssue.SetActive(false);
			if (ConnectionIssueStaticVR) ConnectionIssueStaticVR.SetActive(false);
			if (ConnectionIssueMotionVR) ConnectionIssueMotionVR.SetActive(false);
			if (ConnectionIssueMotionVRPlus) ConnectionIssueMotionVRPlus.SetActive(false);
			if (EmergencyStop) EmergencyStop.SetActive(false);
			if (MovetoRestPosition) MovetoRestPosition.SetActive(false);
			if (MovetoParkPosition) MovetoParkPosition.SetActive(false);
		}

		void Update()
		{
			// The weight label is refreshed only while the tare popup that shows it would be
			// visible.
			if (StaticVR_Manager.GetState() == State.Running && StaticVR_Manager.InconsistantWeight())
				WeightLabel.text = (StaticVR_Manager.GetWeight()).ToString("F2") + " kg";

			if (TareIssue) TareIssue.SetActive(StaticVR_Manager.GetState() == State.Running && StaticVR_Manager.InconsistantWeight());
			if (ConnectionIssueStaticVR) ConnectionIssueStaticVR.SetActive(StaticVR_Manager.Instance.usage == Usage.Needed && !StaticVR_Manager.IsFound());
			if (ConnectionIssueMotionVR) ConnectionIssueMotionVR.SetActive(MotionVR_Manager.Instance.usage == Usage.Needed && !MotionVR_Manager.IsFound());
			// The MotionVRPlus connection popup is kept hidden regardless of device state.
			if (ConnectionIssueMotionVRPlus) ConnectionIssueMotionVRPlus.SetActive(false);
			if (EmergencyStop) EmergencyStop.SetActive(MotionVR_Manager.IsEmergencyStop());
			if (MovetoParkPosition) MovetoParkPosition.SetActive(MotionVR_Manager.IsShutdownInProgress());
			if (MovetoRestPosition) MovetoRestPosition.SetActive(MotionVR_Manager.IsInitializationInProgress());
		}

		public void Tare()
		{
			// Taring is only forwarded while the force plate is running.
			if(StaticVR_Manager.GetState() == State.Running)
			{
				StaticVR_Manager.Tare();
			}
		}
	}
}
