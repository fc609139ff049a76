// Stand-in for Valve.VR.SteamVR_Recenter (a SteamVR helper): goes on the tracking origin, an
// ancestor of the head camera (Camera.main). Recenter() takes the head's current pose as the new
// origin: the origin turns about its parent's up and moves so the head stands over its parent's
// origin and looks along its parent's forward. The height stays, as the floor does not move.
// Scales on the way from origin to head are taken as 1.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Recenter : MonoBehaviour
    {
        public static SteamVR_Recenter instance;

        private void Awake()
        {
            instance = this;
        }

        public void Recenter()
        {
            // The head's position and forward in this transform's space.
            Transform head = Camera.main.transform;
            Vector3 position = head.localPosition;
            Vector3 forward = head.localRotation * new Vector3(0, 0, 1);
            for (Transform t = head.parent; t != transform; t = t.parent)
            {
                position = t.localRotation * position + t.localPosition;
                forward = t.localRotation * forward;
            }
            Quaternion turn = Quaternion.Euler(0, -(float)System.Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);
            Vector3 shift = turn * new Vector3(-position.x, 0, -position.z);
            transform.localRotation = turn;
            transform.localPosition = new Vector3(shift.x, transform.localPosition.y, shift.z);
        }
    }
}
