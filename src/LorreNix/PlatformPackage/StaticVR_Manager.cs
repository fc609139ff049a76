/*
 * Global access point for the force plate, built like MotionVR_Manager: one scene instance holds a
 * list of force-plate devices, and the configuration picks the active entry on every call. Static
 * members forward activation, state, taring, centre-of-gravity and weight readings to that device.
 * They return Disabled, zero or Vector2.zero when no device exists. The instance forwards its own
 * Awake, Update and OnApplicationQuit to the device, and MotionVR_Manager's flexible mode reads
 * the plate through GetCoG and ClampCoG.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace LorreNix.PlatformPackage
{
    public class StaticVR_Manager : Singleton<StaticVR_Manager>
    {
        #region Configuration

        public Usage usage = Usage.Needed;
        /// <summary>
        /// Indexed by the integer value of the configured ForcePlateDevice, so its order must
        /// follow that enum; NONE is checked before indexing.
        /// </summary>
        public List<ForcePlateDevice_Base> forcePlateDevices = new List<ForcePlateDevice_Base>();

        [Header("Settings")]
        public float smoothnessDuration = 0.25f;

        public float minimalWeight = 2.0f;
        public float sensitivity = 1.0f;

        [Header("Debug")]
        public bool verbose = true;
        #endregion

        #region Static variables

        /// <summary>
        /// Set in OnApplicationQuit before the device is notified.
        /// </summary>
        private bool _shutdownInProgress;
        public static bool IsShutdownInProgress()
        {
            return Instance._shutdownInProgress;
        }

        #endregion

        #region Utility Variables

        public static bool Verbose
        {
            get
            {
                // False with no manager instance.
                if (Instance == null) return false;
                return Instance.verbose;
            }
        }

        #endregion
        public ForcePlateDevice forcePlateDevice;
        /// <summary>
        /// Resolved on each call, loading the platform configuration from file if needed. Returns
        /// null with no instance or when the configuration says NONE.
        /// </summary>
        public static ForcePlateDevice_Base CurrentForcePlateDevice
        {
            get
            {
                if (Instance == null) return null;

                if (PlatformsConfiguration.Singleton == null) PlatformsConfiguration.LoadFromFile();
                
                if (PlatformsConfiguration.Singleton.forcePlateDevice == ForcePlateDevice.NONE) return null;
                return Instance.forcePlateDevices[(int)PlatformsConfiguration.Singleton.forcePlateDevice];
            }
        }


#region Manager Initialisation

        protected override void Awake()
        {
            base.Awake();
            // A later copy (its scene loaded again) is already destroyed; the kept device is not its to reset.
            if (Instance != this) return;

            // Lets the device's WantsToQuit answer Unity's quit request.
            if (CurrentForcePlateDevice != null) Application.wantsToQuit += CurrentForcePlateDevice.WantsToQuit;

            if (PlatformsConfiguration.Singleton == null) PlatformsConfiguration.LoadFromFile();
            // Forwards Awake to the selected device once the configuration is loaded.
            if (CurrentForcePlateDevice != null) CurrentForcePlateDevice.Awake();
        }
#endregion

        internal static bool IsFound()
        {
            // Running, Initialization, ConnectionLost and EmergencyStop count as found;
            // Disconnected and Disabled, including the no-device case, do not.
            return IsReady() || GetState() == State.Initialization || GetState() == State.ConnectionLost || GetState() == State.EmergencyStop;
        }

        internal static bool IsReady()
        {
            return GetState() == State.Running;
        }

        private void Update()
        {
            if (CurrentForcePlateDevice != null) CurrentForcePlateDevice.Update();
        }
#region Utility Functions

        #region Main

        public static void Activate()
        {
            if (CurrentForcePlateDevice != null) CurrentForcePlateDevice.Activate();
        }

        public static void RestartResearch()
        {
            // Retries only from Disconnected or Disabled; with no device selected, Activate does
            // nothing.
            if (GetState() == State.Disconnected || GetState() == State.Disabled)
            {
                Activate();
            }
        }


        public static State GetState()
        {
            // Disabled stands for "no selected device".
            return CurrentForcePlateDevice != null ? CurrentForcePlateDevice.GetState() : State.Disabled;
        }


        internal static void Tare()
        {
            if (CurrentForcePlateDevice != null) CurrentForcePlateDevice.Tare();
        }

        #endregion

        #region Capteur's related

        public static Vector2 GetCoG()
        {
            // Returns the device's value as given, without clamping; ClampCoG limits it for motion
            // use. Returns Vector2.zero without a device.
            if (CurrentForcePlateDevice != null) return CurrentForcePlateDevice.GetCoG();
            return Vector2.zero;
        }

        public static Vector2 GetRealCoG()
        {
            // Converts the unclamped CoG through the device's RealCoG; zero without a device.
            return RealCoG(GetCoG());
        }


        public static float GetWeight()
        {
            if (CurrentForcePlateDevice != null) return CurrentForcePlateDevice.GetWeight();
            return 0;
        }

        /// <summary>
        /// If the weight is impossible (negative weight or higher than the maximum load), we asume there is a problem with the forceplate.
        /// </summary>
        public static bool InconsistantWeight()
        {
            var weight = GetWeight();
            // Both limits are exclusive: -10 and 2400 still count as consistent, while -10.5 or
            // 2400.5 do not. With no device the weight is 0, which counts as consistent.
            return weight < -10 || weight > 2400;

        }

        public static Vector2 ClampCoG(Vector2 unclampedCoG)
        {
            // Each axis is clamped separately to [-1, 1]: (1.4, -0.3) becomes (1, -0.3).
            return new Vector2(Mathf.Clamp(unclampedCoG.x, -1, 1), Mathf.Clamp(unclampedCoG.y, -1, 1));
        }

        public static Vector2 RealCoG(Vector2 relativeCoG)
        {
            // The device maps a relative CoG to its real coordinates, and RelativeCoG does the
            // reverse. Both return zero without a device.
            if (CurrentForcePlateDevice != null) return CurrentForcePlateDevice.RealCoG(relativeCoG);
            return Vector2.zero;
        }

        public static Vector2 RelativeCoG(Vector2 realCoG)
        {
            if (CurrentForcePlateDevice != null) return CurrentForcePlateDevice.RelativeCoG(realCoG);
            return Vector2.zero;
        }



        #endregion

#endregion

#region Unity Message Handling

        private void OnApplicationQuit()
        {
            _shutdownInProgress = true;
            if (CurrentForcePlateDevice != null) CurrentForcePlateDevice.OnApplicationQuit();
        }

#endregion
    }
}
