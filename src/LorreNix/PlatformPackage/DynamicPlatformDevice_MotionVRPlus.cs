using System.IO.Ports;
using System.Threading;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Same behaviour as MotionVR; only the controller object name differs.
    /// </summary>
    public class DynamicPlatformDevice_MotionVRPlus : DynamicPlatformDevice_MotionVR
    {

        public override void Activate()
        {
            if (MotionVR_Manager.Verbose)
                Debug.Log("[MotionVR Plus] Activate");
            if (_threadController == null)
            {
                _threadController = ThreadController.Instantiate(transform, "MotionVRPlus_ThreadController");
            }
            
            if (!_threadController.IsRunning())
            {
                // The same Thread loop, and so the same MotionVR states and port number, is used
                // here.
                _threadController.StartThread(Thread, null, false);
            }            
        }

        /// <summary>
        /// The surge actuator is driven over the seat's port by the same thread, so it shares the
        /// seat's state, unless its usage is Disabled.
        /// </summary>
        public State GetSurgeActuatorState()
        {
            if (MotionVR_Manager.Instance.usage_surge == Usage.Disabled)
                return State.Disabled;
            return GetState();
        }
    }
}
