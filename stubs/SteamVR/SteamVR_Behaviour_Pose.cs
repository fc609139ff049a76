// Stand-in for Valve.VR.SteamVR_Behaviour_Pose (SteamVR plugin): the object that follows a tracked
// controller. No device is tracked here: deviceIndex is the controller's index, -1 for none.
namespace Valve.VR
{
    public class SteamVR_Behaviour_Pose : UnityEngine.MonoBehaviour
    {
        public int deviceIndex = -1;

        public int GetDeviceIndex()
        {
            return deviceIndex;
        }
    }
}
