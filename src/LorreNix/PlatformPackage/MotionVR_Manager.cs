/*
 * Global access point for the motion platform: one scene instance holds a list of device objects,
 * and the entry chosen by the loaded platform configuration does the device work. Static members
 * resolve that device on every call and forward activation, state, factor presets and shutdown to
 * it. They return neutral values (Disabled, 0, zero modifiers) when there is no instance or no
 * device. The instance drives the device's Awake, Update and OnApplicationQuit from its own Unity
 * messages, and each frame it also samples keyboard and joystick input. Motion values arrive
 * through SendModifiers or SendRawModifiers, and GetLogicalModifierToSend picks manual input,
 * force-plate balance or the stored value.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace LorreNix.PlatformPackage
{
    public class MotionVR_Manager : Singleton<MotionVR_Manager>
    {
        #region Configuration

        /// <summary>
        /// Read by StartButtonBlocker: with Needed, the start button waits for the Running state.
        /// </summary>
        public Usage usage = Usage.Needed;
        /// <summary>
        /// Read by Atom_MotionVRPlusState, which shows its retry button only when this is
        /// Optionnal.
        /// </summary>
        public Usage usage_surge = Usage.Needed;

        /// <summary>
        /// Indexed by the integer value of the configured DynamicPlatformDevice, so element order
        /// must follow that enum: value 2 selects element 2, and NONE is checked before any
        /// indexing.
        /// </summary>
        public List<DynamicPlatformDevice_Base> dynamicPlatformDevices = new List<DynamicPlatformDevice_Base>();

        [Header("Debug")]
        public bool verbose = true;
        #endregion

        #region Private variables

        /// <summary>
        /// Set in OnApplicationQuit and reported by IsShutdownInProgress.
        /// </summary>
        private bool _shutdownInProgress;

        /// <summary>
        /// Set by SetEmergencyStop; while true, IsEmergencyStop holds whatever the device state is,
        /// so both send methods drop new values.
        /// </summary>
        private bool _isEmergencyStopEnabled;


        /// <summary>
        /// Last value stored by SendModifiers or SendRawModifiers; GetLogicalModifierToSend returns
        /// it when neither manual nor flexible mode is on, or zeros while it is null.
        /// </summary>
        protected LogicalModifiers _currentModifier;
        /// <summary>
        /// Values recorded through SetSentLogicalModifiers and returned by GetCurrentModifiers.
        /// </summary>
        protected LogicalModifiers _lastSentModifier;

        /// <summary>
        /// Refreshed from keyboard and joystick every Update; used as the motion source when manual
        /// control is on.
        /// </summary>
        protected LogicalModifiers _logicalModifiersFromInputs;

        /// <summary>
        /// When on and manual control is off, motion comes from the force plate's centre of
        /// gravity.
        /// </summary>
        protected bool _flexibleModeEnabled;

        /// <summary>
        /// Takes priority over flexible mode in GetLogicalModifierToSend.
        /// </summary>
        protected bool _manualControlEnabled;

        #endregion

        #region Static variables

        public static bool IsShutdownInProgress()
        {
            return Instance._shutdownInProgress;
        }

        public static bool IsInitializationInProgress()
        {
            return GetState() == State.Initialization;
        }

        public static bool FlexibleModeEnabled
        {
            // Returns false when there is no manager instance.
            get { return Instance != null && Instance._flexibleModeEnabled; }
            
            set { Instance._flexibleModeEnabled = value; }
        }

        public static bool ManualControlEnabled
        {
            get { return Instance != null && Instance._manualControlEnabled; }
            set { Instance._manualControlEnabled = value; }
        }

#endregion

#region Utility fonctions
        /// <summary>
        /// Counts the device as present while it runs, initialises, has lost its connection or is
        /// in emergency stop; Disconnected and Disabled, including the no-device case, return
        /// false.
        /// </summary>
        internal static bool IsFound()
        {
            return IsReady() || GetState() == State.Initialization || GetState() == State.ConnectionLost || GetState() == State.EmergencyStop;
        }

        internal static bool IsReady()
        {
            return GetState() == State.Running;
        }
        public static bool Verbose
        {
            get
            {
                if (Instance == null) return false;
                return Instance.verbose;
            }
        }
#endregion

#region Get/Set Global Variables

        /// <summary>
        /// Reads return 0 with no device. Writing sets the global factor and all six directional
        /// factors to one value, so a single slider move overrides any per-direction tuning.
        /// </summary>
        public static float FactorGlobal
        {
            get
            {
                if (CurrentDynamicPlatformDevice != null) return CurrentDynamicPlatformDevice._factorGlobal;
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorGlobal = value;
                    CurrentDynamicPlatformDevice._factorFront = value;
                    CurrentDynamicPlatformDevice._factorRear = value;
                    CurrentDynamicPlatformDevice._factorLeft = value;
                    CurrentDynamicPlatformDevice._factorRight = value;
                    CurrentDynamicPlatformDevice._factorBottom = value;
                    CurrentDynamicPlatformDevice._factorTop = value;
                }
            }
        }

        public static float FactorFront
        {
            get
            {
                if (CurrentDynamicPlatformDevice != null) return CurrentDynamicPlatformDevice._factorFront;
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorFront = value;
                }
            }
        }

        public static float FactorRear
        {
            get
            {
                if (CurrentDynamicPlatformDevice != null) return CurrentDynamicPlatformDevice._factorRear;
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorRear = value;
                }
            }
        }

        public static float FactorLeft
        {
            get
            {
                if (CurrentDynamicPlatformDevice != null) return CurrentDynamicPlatformDevice._factorLeft;
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorLeft = value;
                }
            }
        }

        public static float FactorRight
        {
            get
            {
                if (CurrentDynamicPlatformDevice != null) return CurrentDynamicPlatformDevice._factorRight;
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorRight = value;
                }
            }
        }

        public static float FactorTop
        {
            get
            {
                // Caps the reported top factor at 1 without changing the stored value: a stored
                // 1.5 reads as 1, a stored 0.6 reads as 0.6.
                if (CurrentDynamicPlatformDevice != null) return Mathf.Min(CurrentDynamicPlatformDevice._factorTop, 1);
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorTop = value;
                }
            }
        }

        public static float FactorBottom
        {
            get
            {
                // Same cap as FactorTop: stored bottom factors above 1 read back as 1.
                if (CurrentDynamicPlatformDevice != null) return Mathf.Min(CurrentDynamicPlatformDevice._factorBottom, 1);
                else return 0;
            }
            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    CurrentDynamicPlatformDevice._factorBottom = value;
                }
            }
        }

#endregion

        /// <summary>
        /// Resolved anew on every call from the configuration, which is loaded from file the first
        /// time. Changing the configured device therefore switches what every static member talks
        /// to. Returns null with no manager instance or when the configuration says NONE.
        /// </summary>
        public static DynamicPlatformDevice_Base CurrentDynamicPlatformDevice
        {
            get
            {
                if (Instance == null) return null;

                if (PlatformsConfiguration.Singleton == null) PlatformsConfiguration.LoadFromFile();

                if (PlatformsConfiguration.Singleton.dynamicPlatformDevice == DynamicPlatformDevice.NONE) return null;
                return Instance.dynamicPlatformDevices[(int)PlatformsConfiguration.Singleton.dynamicPlatformDevice];
            }
        }

#region Manager Initialisation

        protected override void Awake()
        {
            base.Awake();
            // A later copy (its scene loaded again) is already destroyed; the kept device is not its to reset.
            if (Instance != this) return;

            // Hooks the device into Unity's quit request, so its WantsToQuit result can allow or
            // hold back closing.
            if (CurrentDynamicPlatformDevice != null) Application.wantsToQuit += CurrentDynamicPlatformDevice.WantsToQuit;

            if (PlatformsConfiguration.Singleton == null) PlatformsConfiguration.LoadFromFile();
            // Starts the manual-input modifiers at zero so GetLogicalModifierToSend has a value
            // before the first Update.
            _logicalModifiersFromInputs = new LogicalModifiers(0f,0f,0f,0f);

            // Forwards Unity's Awake to the selected device once the configuration is loaded.
            if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice.Awake();
        }


        private void Update()
        {
            // Input is sampled before the device's Update runs, so within this frame manual
            // control already reflects the current keys.
            _logicalModifiersFromInputs = GetModifiersFromInputs();

            if (CurrentDynamicPlatformDevice != null)
                CurrentDynamicPlatformDevice.Update();
        }
#endregion

#region Utility Functions

        #region Main

        public static void Activate()
        {
            if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice.Activate();
        }

        public static LogicalModifiers GetCurrentModifiers()
        {
            // The !Instance test uses Unity's object check, so a destroyed manager also yields
            // zeros. Zeros are also returned until SetSentLogicalModifiers has run.
            if (!Instance || Instance._lastSentModifier == null) return new LogicalModifiers(0f, 0f, 0f, 0f);
            return Instance._lastSentModifier;
        }

        /// <summary>
        /// Retries only from Disconnected or Disabled; Disabled also covers the no-device case,
        /// where Activate does nothing.
        /// </summary>
        public static void RestartResearch()
        {
            if (GetState() == State.Disconnected || GetState() == State.Disabled)
            {
                Activate();
            }
        }


        public static State GetState()
        {
            // Disabled stands for "no device selected", so every state check above treats that
            // case like a disabled device.
            return CurrentDynamicPlatformDevice != null ? CurrentDynamicPlatformDevice.GetState() : State.Disabled;
        }

        public static void SetFactorPreset(float percentage)
        {
            if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice.SetFactorPreset(percentage);
        }

        public static bool IsPresetCoroutineRunning()
        {
            // False with no device, which leaves the amplitude slider and preset buttons enabled.
            return CurrentDynamicPlatformDevice != null && CurrentDynamicPlatformDevice.IsPresetCoroutineRunning();
        }

        #endregion

        #region Security

        public static void SetEmergencyStop()
        {
            Instance._isEmergencyStopEnabled = true;
        }

        public static bool IsClosing()
        {
            return GetState() == State.Closing;
        }

        public static bool IsEmergencyStop()
        {
            // True when either the device reports EmergencyStop or SetEmergencyStop has raised the
            // local flag.
            return GetState() == State.EmergencyStop || Instance._isEmergencyStopEnabled;
        }

        public static void MoveToEmergencyTop()
        {
        }

        public static void MoveToEmergencyBottom()
        {
        }

        #endregion

        #region Data Transmission

        /// <summary>
        /// Scales the values through the device's factors before storing them. During emergency
        /// stop the call is ignored and the last stored value stays in place.
        /// </summary>
        public static void SendModifiers(LogicalModifiers modifiers)
        {
            if(!IsEmergencyStop())
            Instance._currentModifier = CurrentDynamicPlatformDevice.ApplyFactors(modifiers);
        }

        /// <summary>
        /// Stores values unscaled, bypassing the global and directional factors.
        /// </summary>
        public static void SendRawModifiers(LogicalModifiers modifiers)
        {
            if (!IsEmergencyStop())
                Instance._currentModifier = modifiers;
        }

        /// <summary>
        /// Picks the source by priority: manual input, then force-plate balance, then the value
        /// last stored by a send method. Manual and flexible sources are scaled here at read time;
        /// the stored value was scaled, or not, when it was sent.
        /// </summary>
        public static LogicalModifiers GetLogicalModifierToSend()
        {
            if (!Instance) return new LogicalModifiers(0f,0f,0f,0f);

            if (ManualControlEnabled)
            {
                return CurrentDynamicPlatformDevice.ApplyFactors(Instance._logicalModifiersFromInputs);
            }
            else if (FlexibleModeEnabled)
            {
                return CurrentDynamicPlatformDevice.ApplyFactors(GetModifiersFromStaticVR());
            }
            else 
            {
                return (Instance._currentModifier != null) ? Instance._currentModifier : new LogicalModifiers(0f, 0f, 0f, 0f);
            }
        }

        internal static LogicalModifiers GetModifiersFromInputs()
        {
            // Pitch and roll come straight from Unity's Vertical and Horizontal axes, unsmoothed.
            float inputPitch = Input.GetAxisRaw("Vertical");
            float inputRoll = Input.GetAxisRaw("Horizontal");

            bool inputBackward = Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.JoystickButton4);
            bool inputForward = Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.JoystickButton5);
            // Heave is -1 while keypad minus or joystick button 4 is held, +1 for keypad plus or
            // button 5, and 0 otherwise. Holding both gives -1 because the min trigger is tested
            // first.
            float inputHeave = GetAxisRaw(inputBackward, inputForward, -1f, 1f, 0);

            bool inputSurgeTop = Input.GetKey(KeyCode.KeypadDivide) || Input.GetKey(KeyCode.JoystickButton3);
            bool inputSurgeBottom = false;
            // Surge only rises: its lower trigger is fixed false, so it is 1 while keypad divide
            // or joystick button 3 is held and 0 otherwise.
            float inputSurge = GetAxisRaw(inputSurgeBottom, inputSurgeTop, 0, 1, 0);

            return new LogicalModifiers(inputPitch, inputRoll, inputHeave, inputSurge);
        }

        /// <summary>
        /// The min trigger wins over the max trigger; defaultValue applies when neither is set.
        /// </summary>
        internal static float GetAxisRaw(bool minTrigger, bool maxTrigger, float min, float max, float defaultValue)
        {
            if (minTrigger) return min;
            if (maxTrigger) return max;
            return defaultValue;
        }

        internal static LogicalModifiers GetModifiersFromStaticVR()
        {
            // Balance position maps to tilt: CoG y becomes pitch and x becomes roll, each clamped
            // to [-1, 1]. For example, CoG (1.4, -0.3) gives pitch -0.3 and roll 1, with heave and
            // surge 0.
            Vector2 cog = StaticVR_Manager.ClampCoG(StaticVR_Manager.GetCoG());
            return new LogicalModifiers(cog.y, cog.x, 0f, 0f);
        }

        internal static void SetSentLogicalModifiers(float Pitch, float Roll, float Heave, float Surge)
        {
            // A new object is stored each time, so a LogicalModifiers returned earlier by
            // GetCurrentModifiers is not altered by later calls.
            Instance._lastSentModifier = new LogicalModifiers(Pitch, Roll, Heave, Surge);
        }
        #endregion

#endregion


        #region Unity Message Handling

        private void OnApplicationQuit()
        {
            // The flag is set before the device is told, so IsShutdownInProgress already reads
            // true while the device shuts down.
            _shutdownInProgress = true;
            if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice.OnApplicationQuit();
        }

        #endregion
    }
}
