/*
 * Holds the states the device's background loop steps through. The search state lists the serial
 * ports each tick and starts one ResearchThread for each port that is not yet being probed and not
 * held by a plate. Each probe opens its port and asks for the device name; on a match it hands the
 * open port to the device through a callback, which also removes the probe from the shared list.
 * Once both plates hold open ports the machine moves to Running, which refreshes the CoG every
 * tick. When data stops or a step throws, Running falls back to ConnectionLost, a search without
 * timeout. A shutdown request in Research or Running leads to Closure.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LorreNix.PlatformPackage
{
    public abstract class StaticVRState : StateMachine.State
    {
        /// <summary>
        /// Maps the integer id each subclass returns onto the State enum.
        /// </summary>
        public virtual State GetState()
        {
            return (State)GetStateID();
        }
    }

    public class StaticVRState_Research : StaticVRState
    {
        /// <summary>
        /// Seconds of searching allowed when the manager's usage is Optionnal; after that the
        /// machine stops with NotPresent.
        /// </summary>
        private float duration = 15;

        /// <summary>
        /// Protected so that ConnectionLost can stop it right after Enter.
        /// </summary>
        protected Stopwatch timer;

        private List<ResearchThread> _threadsStarted = new List<ResearchThread>();
        // The probes' callbacks change the list from their own threads: every use of it takes this lock.
        private readonly object _threadsLock = new object();

        public override void Enter()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Enter State_Research");

            // Each entry into the state starts with an empty list, so ports probed during an
            // earlier visit are probed again.
            _threadsStarted = new List<ResearchThread>();
            
            timer = new Stopwatch();
            timer.Start();
            base.Enter();
        }

        public override StateMachine.State Process()
        {
            // Checked first, as in the seat's research, so the application can quit while a plate is missing.
            if (StaticVR_Manager.IsShutdownInProgress())
                return new StaticVRState_Closure();

            // Only optional usage gives up; otherwise the search goes on until both plates are
            // found or shutdown begins.
            if (StaticVR_Manager.Instance.usage == Usage.Optionnal)
            {
                if (timer.Elapsed.TotalSeconds > duration)
                    return new StateMachine.Stop((int)State.NotPresent);
            }

            var forcePlateDevice = StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;

            // Both plates need an open port. The getters used here also close a plate that reports
            // itself inactive, which lets its port be probed again below.
            if (forcePlateDevice?.GetLeftPlatform()?.GetSerialPort()?.IsOpen == true
                && forcePlateDevice?.GetRightPlatform()?.GetSerialPort()?.IsOpen == true)
            {
                return new StaticVRState_Running();
            }

            var ports = SerialPort.GetPortNames();

            // Monitor locks are reentrant, so the lock that StartResearchThread takes again on
            // this same thread does not block.
            lock (_threadsLock)
            foreach (var port in ports)
            {
                // A port is skipped if a probe for it is already listed or a plate already owns
                // it. A probe is removed from the list when it ends, so a port that answered
                // wrongly or timed out is probed again on a later tick.
                if (_threadsStarted.Find(x => x != null && x.GetPortName() == port) == null
                    && forcePlateDevice?.GetLeftPlatform()?.GetSerialPort()?.PortName != port
                    && forcePlateDevice?.GetRightPlatform()?.GetSerialPort()?.PortName != port)
                {
                    StartResearchThread(port);
                }
            }

            return base.Process();
        }

        public override void Exit()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Exit State_Research");

            // On arrète tous les threads de recherches
            lock (_threadsLock)
            for (int i = _threadsStarted.Count - 1; i >= 0; i--)
            {
                // Each probe is stopped inside its own try, so one failure does not leave the rest
                // running. The loop runs backwards because StopResearchThread removes entries from
                // this same list, and a removal only shifts entries already visited.
                try
                {
                    if (_threadsStarted[i] != null)
                    {
                        StopResearchThread(_threadsStarted[i]);
                    }
                }
                catch (Exception)
                {
                }
            }

            // On vide la liste des threads (Port non NULL)
            lock (_threadsLock)
            for (int i = _threadsStarted.Count - 1; i >= 0; i--)
            {
                if (_threadsStarted[i] == null)
                    _threadsStarted.RemoveAt(i);
            }

            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)State.Searching;
        }


        /// <summary>
        /// The probe is added to the list before it starts, so the next Process already sees the
        /// port as taken while the probe is still opening it.
        /// </summary>
        internal void StartResearchThread(string portName)
        {
            var researchThread = new ResearchThread(portName, CallbackLeftPlatformFound, CallbackRightPlatformFound, CallbackInvalidDevice);
            lock (_threadsLock)
                _threadsStarted.Add(researchThread);
            researchThread.Start();
        }

        /// <summary>
        /// Finds the probe by port name under the lock; if none is listed, the overload below does
        /// nothing.
        /// </summary>
        internal void StopResearchThread(string portName)
        {
            lock (_threadsLock)
                StopResearchThread(_threadsStarted.Find(x => x != null && x.GetPortName() == portName));
        }

        /// <summary>
        /// Aborts the probe's thread if its reference is still set, then removes the probe from the
        /// list under the lock.
        /// </summary>
        internal void StopResearchThread(ResearchThread researchThread)
        {
            try
            {
                if (researchThread != null)
                {
                    researchThread.StopThread();

                    // Remove from the list if it's already all here.
                    lock (_threadsLock)
                    if (_threadsStarted.Contains(researchThread))
                    {
                        _threadsStarted.Remove(researchThread);
                    }
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("Unexpected exception on the port list removal : Port " + (researchThread == null ? "NUll" : researchThread.GetPortName()) + " !");
            }
        }

        /// <summary>
        /// Runs on the probe's thread after a failure, an abort or a name mismatch. It closes the
        /// port if it was opened, then removes the probe so the port can be retried.
        /// </summary>
        internal void CallbackInvalidDevice(SerialPort serialPort, string portName)
        {
            if (serialPort != null && serialPort.IsOpen)
                serialPort.Close();

            StopResearchThread(portName);
        }
        /// <summary>
        /// Runs on the probe's thread. The open port is handed to the device, which now owns it,
        /// and only then is the probe removed. At every moment the port is therefore covered either
        /// by the list or by the plate check in Process.
        /// </summary>
        internal void CallbackLeftPlatformFound(SerialPort serialPort)
        {
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).InitializeLeftPlatform(serialPort);
            StopResearchThread(serialPort.PortName);
        }

        internal void CallbackRightPlatformFound(SerialPort serialPort)
        {
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).InitializeRightPlatform(serialPort);
            StopResearchThread(serialPort.PortName);
        }

        /// <summary>
        /// Probes one port on its own thread. The three callbacks are the search state's handlers,
        /// and each exit path of Thread calls exactly one of them.
        /// </summary>
        public class ResearchThread
        {
            string _portName;

            System.Threading.Thread _thread;
            /// <summary>
            /// Characters read so far in answer to the name request; Thread appends to it and
            /// NameMatch inspects it.
            /// </summary>
            string _receivedName;

            SerialPort _serialPort;

            Action<SerialPort> _callbackLeftPlatformFound;
            Action<SerialPort> _callbackRightPlatformFound;
            Action<SerialPort, string> _callbackInvalidDevice;

            /// <summary>
            /// Searching means the text so far could still become a plate name; the other values
            /// end the read loop.
            /// </summary>
            public enum MatchCode
            {
                Invalid = -1,
                Searching = 0,
                LeftPlatformFound = 1,
                RightPlatformFound = 2,
            }

            public ResearchThread(string portName, Action<SerialPort> callbackLeftPlatformFound, Action<SerialPort> callbackRightPlatformFound, Action<SerialPort, string> callbackInvalidDevice)
            {
                _portName = portName;
                _receivedName = "";

                _callbackLeftPlatformFound = callbackLeftPlatformFound;
                _callbackRightPlatformFound = callbackRightPlatformFound;
                _callbackInvalidDevice = callbackInvalidDevice;
            }

            public void Start()
            {
                _thread = new System.Threading.Thread(Thread);
                _thread.Start();
            }

            private void Thread()
            {
                var code = ResearchThread.MatchCode.Searching;

                if (StaticVR_Manager.Verbose)
                    Debug.Log("[StaticVR] Thread started on port " + _portName);
                try
                {
                    _serialPort = new SerialPort(_portName);
                    // Uses 9600 baud, no parity, 8 data bits and one stop bit. The 2 s timeouts
                    // make a silent device raise TimeoutException from ReadByte, which ends the
                    // probe as invalid.
                    _serialPort.BaudRate = 9600;
                    _serialPort.Parity = Parity.None;
                    _serialPort.DataBits = 8;
                    _serialPort.StopBits = StopBits.One;
                    _serialPort.ReadTimeout = 2000;
                    _serialPort.WriteTimeout = 2000;
                    _serialPort.Open();
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();

                    // Reset data flow if already started
                    ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
                    // A plate that is already streaming is told to stop, given 10 ms, and its
                    // pending bytes are drained, so the name reply is not mixed with data.
                    System.Threading.Thread.Sleep(10);
                    _serialPort.ReadExisting();

                    ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.GET_NAME);

                    _receivedName = "";
                    // Reads one byte at a time and appends it as a char, until NameMatch returns
                    // anything other than Searching.
                    while ((code = NameMatch()) == ResearchThread.MatchCode.Searching)
                    {
                        _receivedName += ((char)_serialPort.ReadByte()).ToString();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    if (StaticVR_Manager.Verbose)
                        Debug.Log("[StaticVR] Port " + _portName + ": Abort !");
                    _thread = null;
                    _callbackInvalidDevice(_serialPort, _portName);
                    return;
                }
                catch (TimeoutException)
                {
                    if (StaticVR_Manager.Verbose)
                        Debug.Log("[StaticVR] Port " + _portName + ": Timeout !");
                    _thread = null;
                    _callbackInvalidDevice(_serialPort, _portName);
                    return;
                }
                catch (Exception e)
                {
                    if (StaticVR_Manager.Verbose)
                        Debug.Log("[StaticVR] Port " + _portName + ": Unexpected exception (" + e.Message + ")");
                    _thread = null;
                    _callbackInvalidDevice(_serialPort, _portName);
                    return;
                }
                // Cleared before any callback runs. The callbacks reach StopThread on this same
                // probe, which then finds no thread and does not abort the thread that is running
                // it.
                _thread = null;
                switch (code)
                {
                    case ResearchThread.MatchCode.LeftPlatformFound:
                        if (StaticVR_Manager.Verbose)
                            Debug.Log("[StaticVR] Port " + _portName + ": Left platform found !");
                        _callbackLeftPlatformFound(_serialPort);
                        break;
                    case ResearchThread.MatchCode.RightPlatformFound:
                        if (StaticVR_Manager.Verbose)
                            Debug.Log("[StaticVR] Port " + _portName + ": Right platfrom found !");
                        _callbackRightPlatformFound(_serialPort);
                        break;

                    // Reached on Invalid: the text grew too long or stopped matching either plate
                    // name.
                    default:
                        if (StaticVR_Manager.Verbose)
                            Debug.Log("[StaticVR] Port " + _portName + ": Invalid device (name missmatch: \"" + _receivedName + "\")");
                        _callbackInvalidDevice(_serialPort, _portName);
                        break;
                }
            }

            /// <summary>
            /// Decides from the text received so far. For example, "KFORCE" is still part of both
            /// names, so the result is Searching. "KFORCEPlateR" contains the right name, so the
            /// result is RightPlatformFound. A first byte that appears in neither name gives
            /// Invalid at once. Anything longer than 50 characters is Invalid whatever it holds.
            /// </summary>
            public ResearchThread.MatchCode NameMatch()
            {
                if (_receivedName.Length > 50)
                    return MatchCode.Invalid;

                if (_receivedName.Contains(ForcePlateDevice_KFORCEPlates.KFORCEPlateL))
                    return ResearchThread.MatchCode.LeftPlatformFound;

                if (_receivedName.Contains(ForcePlateDevice_KFORCEPlates.KFORCEPlateR))
                    return ResearchThread.MatchCode.RightPlatformFound;

                if (ForcePlateDevice_KFORCEPlates.KFORCEPlateL.Contains(_receivedName) || ForcePlateDevice_KFORCEPlates.KFORCEPlateR.Contains(_receivedName))
                    return ResearchThread.MatchCode.Searching;

                return ResearchThread.MatchCode.Invalid;
            }

            public string GetPortName()
            {
                return _portName;
            }

            /// <summary>
            /// Abort raises ThreadAbortException in the probe, and its handler then reports the
            /// port as invalid through the callback.
            /// </summary>
            public void StopThread()
            {
                if (_thread != null)
                {
                    _thread.Abort();
                }

                _thread = null;
            }
        }
    }

    public class StaticVRState_Running : StaticVRState
    {
        bool detectedError = false;
        public override void Enter()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Enter State_Running");
            detectedError = false;

            base.Enter();
        }

        /// <summary>
        /// On each tick, a shutdown leads to Closure and a plate without data flow leads to
        /// ConnectionLost; otherwise both CoG values are recomputed. Any exception is logged and
        /// also treated as a lost connection.
        /// </summary>
        public override StateMachine.State Process()
        {
            try
            {
                if (StaticVR_Manager.IsShutdownInProgress())
                {
                    return new StaticVRState_Closure();
                }

                if (detectedError)
                {
                    if (StaticVR_Manager.Verbose)
                        Debug.LogError("[StaticVR] Error detected on enter state -> Connection Lost");
                    return new StaticVRState_ConnectionLost();
                }

                if (!(StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).IsDataFlow())
                {
                    if (StaticVR_Manager.Verbose)
                        Debug.LogError("[StaticVR] Data flow was stopped -> Connection Lost");
                    return new StaticVRState_ConnectionLost();
                }

                (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).GetCoGFromKFORCEPlates();
            }
            catch (Exception e)
            {                      
                Debug.LogException(e);

                return new StaticVRState_ConnectionLost();
            }


            return base.Process();
        }


        public override void Exit()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Exit State_Running");
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)State.Running;
        }
    }

    /// <summary>
    /// A search state whose timer is stopped right after Enter. Elapsed therefore stays near zero
    /// and the optional-usage timeout never fires, so after losing a plate the search waits as long
    /// as it takes. Plates that are still active keep their ports, so only the lost one is looked
    /// for.
    /// </summary>
    public class StaticVRState_ConnectionLost : StaticVRState_Research
    {
        public override void Enter()
        {
            base.Enter();
            timer.Stop();
        }

        public override int GetStateID()
        {
            return (int)State.ConnectionLost;
        }
    }

    /// <summary>
    /// Asks both plates to stop streaming, waits 0.1 s, then stops the machine with Quitting. The
    /// plates are closed on exit, after the stop commands have been sent.
    /// </summary>
    public class StaticVRState_Closure : StaticVRState
    {
        /// <summary>
        /// Grace time for the stop-data-flow commands before the machine stops.
        /// </summary>
        private float duration = 0.1f;
        private Stopwatch timer;

        public override void Enter()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Enter State_Closure");

            // On demande d'arrêter  le flux de données pour les deux plateformes
            var leftPlatform = (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatform();
            if (leftPlatform != null)
                leftPlatform.StopDataFlow();
            var rightPlatform = (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatform();
            if (rightPlatform != null)
                rightPlatform.StopDataFlow();

            timer = new Stopwatch();
            timer.Start();
            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (timer.Elapsed.TotalSeconds > duration)
                return new StateMachine.Stop((int)State.Quitting);
            return base.Process();
        }

        public override void Exit()
        {
            if (StaticVR_Manager.Verbose)
                Debug.Log("[StaticVR] Exit State_Closure");
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).CloseLeftPlatform();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).CloseRightPlatform();
            base.Exit();
        }
        public override int GetStateID()
        {
            return (int)State.Closing;
        }
    }

    /// <summary>
    /// The usual exception shape: three public constructors plus the protected serialization
    /// constructor that a [Serializable] exception needs in order to be deserialized.
    /// </summary>
    [Serializable]
    class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CommunicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
