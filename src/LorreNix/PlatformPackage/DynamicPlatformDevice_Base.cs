using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Base of all dynamic platforms.
    /// </summary>
    public class DynamicPlatformDevice_Base : MonoBehaviour
    {
        /// <summary>
        /// The state machine is created in Awake with no state and replaced by the device thread
        /// once it starts, so Update and GetState never see null after Awake.
        /// </summary>
        protected StateMachine _threadStateMachine;
        protected Coroutine _moveFactorsCoroutine;

        /// <summary>
        /// Dynamic configuration values, for testing purpose
        /// Multiplies global factors on each axes.
        /// </summary>
        [Header("Factors")]
        public float _factorGlobal = 0.25f;
        /// <summary>
        /// Each axis has a factor for its positive side and one for its negative side; ApplyFactors
        /// picks between them by the sign of the input.
        /// </summary>
        public float _factorFront = 0.25f;
        public float _factorRear = 0.25f;
        public float _factorLeft = 0.25f;
        public float _factorRight = 0.25f;
        public float _factorTop = 0.25f;
        public float _factorBottom = 0.25f;

        /// <summary>
        /// Public property accessible for improving GUI experience.
        /// </summary>
        public float FactorGlobal
        {
            get { return _factorGlobal; }
            set
            {
                _factorGlobal = value;
            }
        }
        public float FactorFront
        {
            get { return _factorFront; }
            set
            {
                _factorFront = value;
            }
        }
        public float FactorRear
        {
            get { return _factorRear; }
            set
            {
                _factorRear = value;
            }
        }
        public float FactorLeft
        {
            get { return _factorLeft; }
            set
            {
                _factorLeft = value;
            }
        }
        public float FactorRight
        {
            get { return _factorRight; }
            set
            {
                _factorRight = value;
            }
        }
        public float FactorTop
        {
            get { return _factorTop; }
            set
            {
                _factorTop = value;
            }
        }
        public float FactorBottom
        {
            get { return _factorBottom; }
            set
            {
                _factorBottom = value;
            }
        }

        /// <summary>
        /// Default max amplitude for pitch. In degree, for 1.0f logical variable.
        /// To be overriden in derivated class.
        /// </summary>
        public float MaxPitchAmplitude = 24;
        /// <summary>
        /// Default max amplitude for roll. In degree, for 1.0f logical variable.
        /// To be overriden in derivated class.
        /// </summary>
        public float MaxRollAmplitude = 24;
        /// <summary>
        /// Default max amplitude for heave. In meters, for 1.0f logical variable.
        /// To be overriden in derivated class.
        /// </summary>
        public float MaxHeaveAmplitude = 0.15f;

        /// <summary>
        /// Initialize state machine.
        /// </summary>
        public virtual void Awake()
        {
            // A machine with no state is not running, so GetState reports Disabled until Activate
            // starts the device thread.
            _threadStateMachine = new StateMachine(null);
        }

        /// <summary>
        /// Check if the state machine is not running, which is an anormal state.
        /// </summary>
        public virtual void Update()
        {
            // Quit only once the machine has stopped on the Quitting state; stopping on Disabled
            // leaves the application open.
            if (!_threadStateMachine.IsRunning()
                && _threadStateMachine.GetStateID() == (int)State.Quitting)
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Before to enable this script, please check if the platform dependencies are satisfied.
        /// </summary>
        public virtual void Activate() { }

        public virtual State GetState()
        {
            if (_threadStateMachine == null
                || !_threadStateMachine.IsRunning())
                return State.Disabled;
            return (State)_threadStateMachine.GetStateID();
        }

        /// <summary>
        /// Play coroutine for interpolating factors.
        /// </summary>
        /// <param name="percentage"></param>
        public virtual void SetFactorPreset(float percentage)
        {
            // Only one preset interpolation may run at a time; a new call restarts from the
            // current factors rather than from the old start values.
            if(_moveFactorsCoroutine!=null)
                StopCoroutine(_moveFactorsCoroutine);
            _moveFactorsCoroutine = StartCoroutine(MoveFactors(percentage));
        }
        public virtual bool IsPresetCoroutineRunning()
        {
            // The coroutine clears this field itself when it finishes, so a non-null value means
            // an interpolation is still in progress.
            return _moveFactorsCoroutine != null;
        }

        /// <summary>
        /// Applying configuration factors.
        /// </summary>
        /// <param name="modifiers"></param>
        /// <returns></returns>
        public LogicalModifiers ApplyFactors(LogicalModifiers modifiers)
        {
            // A null input gives a zero command, which leaves the seat level rather than throwing
            // on the device thread.
            if (modifiers == null)
                return new LogicalModifiers(0,0,0,0);
            return new LogicalModifiers(
                    ApplyFactor(modifiers.Pitch ,FactorRear, FactorFront),
                    ApplyFactor(modifiers.Roll, FactorLeft, FactorRight), 
                    ApplyFactor(modifiers.Heave, FactorBottom, FactorTop),
                    modifiers.Surge);
        }

        /// <summary>
        /// Zero counts as positive and is scaled by factorMax, which makes no difference because
        /// zero times any factor is zero.
        /// </summary>
        private float ApplyFactor(float value, float factorMin, float factorMax)
        {
            if (value >= 0)
                return value * factorMax;
            else
                return value * factorMin;
        }

        /// <summary>
        /// Start values are captured once so each frame lerps from a fixed origin; lerping from the
        /// live values would ease out instead of moving linearly.
        /// </summary>
        private IEnumerator MoveFactors(float percentage)
        {
            float base_factorGlobal = FactorGlobal;
            float base_factorFront = FactorFront;
            float base_factorRear = FactorRear;
            float base_factorLeft = FactorLeft;
            float base_factorRight = FactorRight;
            float base_factorTop = FactorTop;
            float base_factorBottom = FactorBottom;

            //v = d/t -> t = d/v
            //3*d (secondes) -> complete movement at 1.0f
            float maxDistance = Mathf.Max(new float[] {
                Mathf.Abs(percentage - FactorFront),
                Mathf.Abs(percentage - FactorRear),
                Mathf.Abs(percentage- FactorLeft),
                Mathf.Abs(percentage - FactorRight),
                Mathf.Abs(percentage - FactorTop),
                Mathf.Abs(percentage - FactorBottom)});

            float time = 0;
            // Speed is one full unit per three seconds, so moving every factor from 0.25 to 1.0
            // takes 3 * 0.75 = 2.25 seconds.
            float duration = 3 * maxDistance; //time is divided by distance.

            // A zero duration skips the loop and avoids dividing by zero in time / duration.
            while(duration > 0 && time < duration)
            {
                time += Time.deltaTime;
                FactorGlobal = Mathf.Lerp(base_factorGlobal, percentage, time / duration);
                FactorFront = Mathf.Lerp(base_factorFront, percentage, time / duration);
                FactorRear = Mathf.Lerp(base_factorRear, percentage, time / duration);
                FactorLeft = Mathf.Lerp(base_factorLeft, percentage, time / duration);
                FactorRight = Mathf.Lerp(base_factorRight, percentage, time / duration);
                FactorTop = Mathf.Lerp(base_factorTop, percentage, time / duration);
                FactorBottom = Mathf.Lerp(base_factorBottom, percentage, time / duration);
                yield return new WaitForEndOfFrame();
            }
            // Snapping to the target after the loop removes the overshoot or shortfall left by the
            // last frame's deltaTime.
            FactorFront = percentage;
            FactorRear = percentage;
            FactorLeft = percentage;
            FactorRight = percentage;
            FactorTop = percentage;
            FactorBottom = percentage;
            FactorGlobal = percentage;
            _moveFactorsCoroutine = null;
        }

        public virtual bool WantsToQuit()
        {
            return true;
        }
        public virtual void OnApplicationQuit() {}
    }
}
