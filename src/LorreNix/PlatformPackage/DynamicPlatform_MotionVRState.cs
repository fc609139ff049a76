/*
 * Defines the seat's connection lifecycle as states run by the worker thread's state machine.
 * Research keeps opening COM8; Initilization then holds the neutral pose at low speed for 5
 * seconds, and Running streams the current pose. Emergency stop and shutdown requests from
 * MotionVR_Manager lead to EmergencyStop or Closure, and Closure stops the machine with Quitting.
 * Each state reaches the device through MotionVR_Manager.CurrentDynamicPlatformDevice cast to
 * DynamicPlatformDevice_MotionVR, and each GetStateID value is what the device's GetState reports.
 */
using System.Diagnostics;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    public abstract class MotionVRState : StateMachine.State
    {
        /// <summary>
        /// Casts the state's own ID to the State enum.
        /// </summary>
        public virtual State GetState() { return (State)GetStateID(); }
    }
    public class MotionVRState_Research : MotionVRState
    {
        private float duration = 15;
        Stopwatch timer;
        public override void Enter()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Enter State_Research");
            timer = new Stopwatch();
            timer.Start();
        }
        public override StateMachine.State Process()
        {

            // Shutdown is checked first, so a shutdown request during the search still passes
            // through Closure.
            if (MotionVR_Manager.IsShutdownInProgress())
                return new MotionVRState_Closure();

            //Only if it's optional, will close the program if there is an issue with serial port.
            if (MotionVR_Manager.Instance.usage == Usage.Optionnal)
            {
                // An optional seat gives up after 15 seconds and stops the machine as Disabled; in
                // any other usage the search retries without limit.
                if (timer.Elapsed.TotalSeconds > duration)
                    return new StateMachine.Stop((int)State.Disabled);
            }

            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
            // The call above closes and reopens COM8 each iteration, about every 11 ms, until this
            // check succeeds.
            if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
            {
                return new MotionVRState_Initilization();
            }
            return base.Process();
        }
        public override void Exit()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Exit State_Research");            
        }

        public override int GetStateID()
        {
            
            return (int)State.Connect;
        }
    }
    public class MotionVRState_Initilization : MotionVRState
    {
        private float duration = 5;
        Stopwatch timer;
        public override void Enter()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Enter State_Initilization");
            timer = new Stopwatch();
            timer.Start();

            // Sets the slow 0.02 speed, then commands the neutral pose. A failure here is only
            // logged, and Process keeps sending the pose anyway.
            try
            {
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(0.02f);                
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendDataToMotionVR(new LogicalModifiers(0f, 0f, 0f));
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

        }
        public override StateMachine.State Process()
        {
            // The timeout is checked before emergency stop and shutdown, so once 5 seconds pass
            // the next step goes to Running, which checks both itself.
            if (timer.Elapsed.TotalSeconds > duration)
            {                
                return new MotionVRState_Running();
            }
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendDataToMotionVR(new LogicalModifiers(0f, 0f, 0f));
            // The neutral frame is sent before these checks, and an exception from that send is
            // not caught in this method.
            if (MotionVR_Manager.IsEmergencyStop())
                return new MotionVRState_EmergencyStop();
            if (MotionVR_Manager.IsShutdownInProgress())
                return new MotionVRState_Closure();
            return base.Process();
        }
        /// <summary>
        /// Restores speed 1 whatever state follows. Closure's Enter sets 0.02 again if the port is
        /// ready.
        /// </summary>
        public override void Exit()
        {
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(1f);            
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Exit State_Initilization");
        }
        public override int GetStateID()
        {
            return (int)State.Initialization;
        }
    }
    public class MotionVRState_Running : MotionVRState
    {
        public override void Enter()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Enter State_Running");            
        }
        public override StateMachine.State Process()
        {            
            try
            {
                // Emergency stop takes priority over shutdown.
                if (MotionVR_Manager.IsEmergencyStop())
                    return new MotionVRState_EmergencyStop();
                if (MotionVR_Manager.IsShutdownInProgress())
                    return new MotionVRState_Closure();

                // A lost port is reopened here instead of in a separate state. Any exception in
                // this block closes the port, so the next iteration tries to reopen it.
                if (!(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
                else
                {                    
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendCurrentDataToMotionVR();                    
                }
            }
            catch (System.Exception)
            {
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).CloseSerialPort();
                //Event on RunningState handles connectivity error.
            }


            return base.Process();
        }
        public override void Exit()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Exit State_Running");            
        }
        public override int GetStateID()
        {
            // Reports Idle while the port is down, so the device shows Idle during reconnection.
            if (!(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                return (int)State.Idle;
            return (int)State.Running;
        }
    }
    public class MotionVRState_Closure : MotionVRState
    {
        private float duration = 5;
        Stopwatch timer;
        public override void Enter()
        {
            if (MotionVR_Manager.Verbose)
                UnityEngine.Debug.Log("[MotionVR] Enter State_Closure : Release version");
            try
            {
                UnityEngine.Debug.Log("Is port ready : " + (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady());
                // Only when a port is open does it reopen COM8, set the slow 0.02 speed and send
                // all-zero cylinder values, which go out clamped to 0200.
                if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                {
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(0.02f);

                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendRawDataToMotionVR(new int[] { 0, 0, 0, 0 });
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            timer = new Stopwatch();
            timer.Start();
        }
        public override StateMachine.State Process()
        {
            // Stops with Quitting after 5 seconds, or at once if the port is not ready, including
            // when none was open at Enter.
            if (timer.Elapsed.TotalSeconds > duration || !(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
            {
                return new StateMachine.Stop((int)State.Quitting);
            }
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendRawDataToMotionVR(new int[] { 0, 0, 0, 0 });
            return base.Process();
        }
        public override void Exit()
        {
            if (MotionVR_Manager.Verbose)                
                UnityEngine.Debug.Log("[MotionVR] Exit State_Closure");
            // Closes the port on the way out.
            if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).CloseSerialPort();
        }
        public override int GetStateID()
        {
            return (int)State.Closing;
        }
    }

    public class MotionVRState_EmergencyStop : MotionVRState
    {
        /// <summary>
        /// Sends nothing and returns no state of its own, so this thread writes no frames while in
        /// this state.
        /// </summary>
        public override StateMachine.State Process()
        {
            return base.Process();
        }
        public override int GetStateID()
        {
            return (int)State.EmergencyStop;
        }
    }
}
