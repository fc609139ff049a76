/*
 * Drives a pair of KFORCE plates, left and right, each a KFORCEPlate bound to its own serial port.
 * Activate starts a background loop that steps a StateMachine, beginning in
 * StaticVRState_Research, about every 11 ms. Those states install plates through
 * InitializeLeftPlatform and InitializeRightPlatform, and while running they call
 * GetCoGFromKFORCEPlates each tick to refresh _rawCoG and _smoothedCoG. The main thread reads
 * those fields and the per-plate weights through the getters, so both threads share the plate
 * references and CoG vectors. Every plate getter closes and drops a plate that no longer reports
 * itself active, and WantsToQuit only agrees once the state machine has stopped.
 */
using System.IO.Ports;
using System.Diagnostics;
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

namespace LorreNix.PlatformPackage
{
    public class ForcePlateDevice_KFORCEPlates : ForcePlateDevice_Base
    {
        /// <summary>
        /// Used to merge the two plates' CoG values through ComputeCoG, and to map between real and
        /// relative CoG.
        /// </summary>
        public PlatformSetting _platformModelSettings;
        public KalmanSettings _kalmanSettings;

        /// <summary>
        /// Names a plate sends back in answer to the name request; the probe threads match the
        /// received text against these to tell left from right.
        /// </summary>
        public const string KFORCEPlateL = "KFORCEPlateL";
        public const string KFORCEPlateR = "KFORCEPlateR";

        /// <summary>
        /// Hosts the background loop; Activate creates it on first use and reuses it on later
        /// calls.
        /// </summary>
        protected ThreadController _threadController;

        protected KFORCEPlate _leftPlatform;
        protected KFORCEPlate _rightPlatform;
        /// <summary>
        /// Both are written on the state-machine thread by GetCoGFromKFORCEPlates and read by
        /// GetRawCoG and GetCoG. _rawCoG comes from the plates' raw readings, _smoothedCoG from
        /// their time-based ones.
        /// </summary>
        protected Vector2 _rawCoG;
        protected Vector2 _smoothedCoG;

        public override void Awake()
        {
            base.Awake();
            _leftPlatform = null;
            _rightPlatform = null;
            _threadController = null;
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Runs on the thread started by Activate. Each pass calls Process once, then sleeps for
        /// the rest of an 11.11 ms slot, about 90 passes a second. For example, if Process took 4
        /// ms the sleep is round(7.11) = 7 ms, and if it took 12 ms or more there is no sleep.
        /// Restart comes after the sleep, so each slot measures Process plus the sleep. The loop
        /// lasts while IsRunning reports true.
        /// </summary>
        protected virtual void Thread()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Thread started !");

            // A new machine is built on every run, so each activation starts again from the port
            // search.
            _threadStateMachine = new StateMachine(new StaticVRState_Research ());

            var timer = new Stopwatch();
            timer.Start();
            while (_threadStateMachine.IsRunning())
            {
                _threadStateMachine.Process();

                if (timer.ElapsedMilliseconds < 11.111111f)
                {
                    System.Threading.Thread.Sleep(Mathf.RoundToInt(11.111111f - timer.ElapsedMilliseconds));
                }
                timer.Restart();
            }
        }

        /// <summary>
        /// The loop is started only if it is not already running, so repeated calls do not spawn a
        /// second thread.
        /// </summary>
        public override void Activate()
        {
            if (_threadController == null)
                _threadController = ThreadController.Instantiate(StaticVR_Manager.Instance.transform, "ForcePlateDevice_StaticVR_ThreadController");

            if (!_threadController.IsRunning())
                _threadController.StartThread(Thread, null, false);
        }
        /// <summary>
        /// Tares each plate that is present and still active; a missing plate is skipped.
        /// </summary>
        public override void Tare()
        {
            var leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
                leftPlatform.Tare();

            var rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
                rightPlatform.Tare();
        }

        public override State GetState()
        {
            return base.GetState();
        }
        public Vector2 GetRawCoG()
        {
            return _rawCoG;
        }
        public override Vector2 GetCoG()
        {
            return _smoothedCoG;
        }
        /// <summary>
        /// Outside the Running state this reports 0, even if plates are attached.
        /// </summary>
        public override float GetWeight()
        {
            if (GetState() != State.Running)
                return 0;

            return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
        }

        public override Vector2 RealCoG(Vector2 relativeCoG)
        {
            return _platformModelSettings.ConvertCoG(relativeCoG);
        }
        public override Vector2 RelativeCoG(Vector2 realCoG)
        {
            return _platformModelSettings.ConvertCoGInverted(realCoG);
        }

        /// <summary>
        /// Reads at DateTime.Now, and returns 0 when the plate is absent or has just been dropped
        /// as inactive.
        /// </summary>
        public float GetLeftPlatformWeight(PlatformWeightFlag flag)
        {
            var leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
                return leftPlatform.GetWeight(DateTime.Now, flag);
            return 0;
        }

        public Vector2 GetLeftPlatformCoG()
        {
            var leftPlatform = GetLeftPlatform();
            if (leftPlatform != null)
                return leftPlatform.GetCoG(DateTime.Now);
            return Vector2.zero;
        }

        public float GetRightPlatformWeight(PlatformWeightFlag flag)
        {
            var rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
                return rightPlatform.GetWeight(DateTime.Now, flag);
            return 0;
        }

        public Vector2 GetRightPlatformCoG()
        {
            var rightPlatform = GetRightPlatform();
            if (rightPlatform != null)
                return rightPlatform.GetCoG(DateTime.Now);
            return Vector2.zero;
        }

        /// <summary>
        /// Front and Rear add the matching part of both plates, while Left and Right give one
        /// plate's total. Total, and any unlisted flag value, give the sum of both totals.
        /// </summary>
        public float GetWeight(WeightFlag flag)
        {
            if (GetState() != State.Running)
                return 0;

            switch (flag)
            {
                case WeightFlag.Front: return GetLeftPlatformWeight(PlatformWeightFlag.Front) + GetRightPlatformWeight(PlatformWeightFlag.Front);
                case WeightFlag.Rear: return GetLeftPlatformWeight(PlatformWeightFlag.Rear) + GetRightPlatformWeight(PlatformWeightFlag.Rear);
                case WeightFlag.Right: return GetRightPlatformWeight(PlatformWeightFlag.Total);
                case WeightFlag.Left: return GetLeftPlatformWeight(PlatformWeightFlag.Total);
                case WeightFlag.Total: return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
            }
            return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
        }

        /// <summary>
        /// Has a side effect: a plate that no longer reports itself active is closed and the field
        /// is nulled here. Any caller, on either thread, can therefore drop it, and its port name
        /// then stops counting as held by a plate during the search.
        /// </summary>
        internal KFORCEPlate GetLeftPlatform()
        {
            if (_leftPlatform != null && !_leftPlatform.IsActive())
            {
                CloseLeftPlatform();
            }

            return _leftPlatform;
        }

        internal KFORCEPlate GetRightPlatform()
        {
            if (_rightPlatform != null && !_rightPlatform.IsActive())
            {
                CloseRightPlatform();
            }

            return _rightPlatform;
        }

        /// <summary>
        /// Called from a probe thread's callback with a port that is already open; any previous
        /// left plate is closed before it is replaced.
        /// </summary>
        internal void InitializeLeftPlatform(SerialPort serialPort)
        {
            if (_leftPlatform != null)
                _leftPlatform.Close();

            _leftPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Left);
        }

        internal void InitializeRightPlatform(SerialPort serialPort)
        {
            if (_rightPlatform != null)
                _rightPlatform.Close();

            _rightPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Right);
        }

        internal void CloseLeftPlatform()
        {
            if (_leftPlatform != null)
            {
                _leftPlatform.Close();
                _leftPlatform = null;
            }
        }
        internal void CloseRightPlatform()
        {
            if (_rightPlatform != null)
            {
                _rightPlatform.Close();
                _rightPlatform = null;
            }
        }

        internal static void SendMessageToPort(SerialPort serialPort, StaticVRByteCode message)
        {
            SendMessageToPort(serialPort, (byte)message);
        }

        /// <summary>
        /// When the port is null or closed, no write happens and the message is silently dropped.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, byte message)
        {
            var messageBuffer = new byte[1];
            messageBuffer[0] = message;

            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Write(messageBuffer, 0, 1);
            }
        }

        /// <summary>
        /// Computes two merged CoG values. The raw one reads the fields directly and uses each
        /// plate's raw CoG and the total weight of its latest raw tick. The smoothed one uses
        /// time-based readings at DateTime.Now, and its weights go through the getters, which may
        /// drop an inactive plate. A missing plate adds a zero vector with zero weight.
        /// </summary>
        internal void GetCoGFromKFORCEPlates()
        {
            Vector2 rawLeftCoG = _leftPlatform != null ? _leftPlatform.GetRawCoG() : Vector2.zero;
            float rawLeftWeight = _leftPlatform != null ? _leftPlatform.GetRawTickInformation().GetTotalWeight() : 0;

            Vector2 rawRightCoG = _rightPlatform != null ? _rightPlatform.GetRawCoG() : Vector2.zero;
            float rawRightWeight = _rightPlatform != null ? _rightPlatform.GetRawTickInformation().GetTotalWeight() : 0;

            _rawCoG = _platformModelSettings.ComputeCoG(rawLeftCoG, rawLeftWeight, rawRightCoG, rawRightWeight);

            Vector2 leftCoG = _leftPlatform != null ? _leftPlatform.GetCoG(DateTime.Now) : Vector2.zero;
            float leftWeight = GetLeftPlatformWeight(PlatformWeightFlag.Total);
            Vector2 rightCoG = _rightPlatform != null ? _rightPlatform.GetCoG(DateTime.Now) : Vector2.zero;
            float rightWeight = GetRightPlatformWeight(PlatformWeightFlag.Total);

            _smoothedCoG = _platformModelSettings.ComputeCoG(leftCoG, leftWeight, rightCoG, rightWeight);
        }

        /// <summary>
        /// Returns true only when both plates exist and each one reports data flow. With Verbose
        /// on, every missing or inactive plate is logged, even after the first failure is already
        /// known.
        /// </summary>
        internal bool IsDataFlow()
        {
            if (StaticVR_Manager.Verbose && _leftPlatform == null)
            {
                Debug.LogError("Left platform NULL");
            }

            if (StaticVR_Manager.Verbose && _leftPlatform != null && !_leftPlatform.IsDataFlow())
            {
                Debug.LogError("Left platform is inactive");
            }

            if (StaticVR_Manager.Verbose && _rightPlatform == null)
            {
                Debug.LogError("Right platform NULL");
            }

            if (StaticVR_Manager.Verbose && _rightPlatform != null && !_rightPlatform.IsDataFlow())
            {
                Debug.LogError("Right platform is inactive");
            }

            if (_leftPlatform == null || !_leftPlatform.IsDataFlow())
            {
                return false;
            }

            if (_rightPlatform == null || !_rightPlatform.IsDataFlow())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses to quit while the state machine is still running, for example during Closure's
        /// 0.1 s wait. Once the machine has stopped, the hosting thread controller is stopped too
        /// and quitting is allowed.
        /// </summary>
        public override bool WantsToQuit()
        {
            if (_threadStateMachine.IsRunning())
                return false;

            if (_threadController != null && _threadController.IsRunning())
                _threadController.StopThread();

            return true;
        }

        public override void OnApplicationQuit()
        {
        }
    }
}
