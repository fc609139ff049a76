using AForge.Math;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// In order to add new Type of forcePlate, please inherit ForcePlate_Base class. You should override GetCoG and GetWeight methods.
    /// </summary>
    public class ForcePlateDevice_Base : MonoBehaviour
    {
        /// <summary>
        /// The machine is created empty in Awake; GetState returns Disabled until a derived class
        /// starts one.
        /// </summary>
        protected Vector2 _centerOfGravity;
        protected StateMachine _threadStateMachine;

        [System.Serializable]
        public class PlatformSetting
        {
            public Vector2 platformSize;
            public Vector2 platformSpace;

            //with -1 < leftCoG < 1
            //and -1 < rightCoG < 1
            public Vector2 GetCoG(Vector2 leftCoG, float leftWeight, Vector2 rightCoG, float rightWeight)
            {
                //x = Left = -1 Right = 1
                float combinedCoGX =
                    GetCogAxis(Mathf.InverseLerp(-1, 1, leftCoG.x), leftWeight, Mathf.InverseLerp(-1, 1, rightCoG.x), rightWeight, platformSize.x, platformSize.x + Mathf.Abs(platformSpace.x));
                //y = Forward = -1 Rear = 1
                float combinedCoGY =
                    GetCogAxis(Mathf.InverseLerp(-1, 1, leftCoG.y), leftWeight, Mathf.InverseLerp(-1, 1, rightCoG.y), rightWeight, platformSize.y, platformSize.y + Mathf.Abs(platformSpace.y));
                // Maps the combined 0..1 position back to -1..1.
                return new Vector2(combinedCoGX-0.5f, combinedCoGY-0.5f) * 2;
            }


            public Vector2 ConvertCoG(Vector2 relativeCoG)
            {
                // The absolute value of the gap is used, so a negative spacing widens the span
                // just as a positive one does.
                Vector2 totalSpace = platformSize + new Vector2(Mathf.Abs(platformSpace.x), Mathf.Abs(platformSpace.y));
                return 0.5f * new Vector2(totalSpace.x * relativeCoG.x, totalSpace.y * relativeCoG.y);
            }

            public Vector2 ConvertCoGInverted(Vector2 realCOG)
            {
                Vector2 totalSpace = platformSize + new Vector2(Mathf.Abs(platformSpace.x), Mathf.Abs(platformSpace.y));
                return new Vector2(realCOG.x / (totalSpace.x * 0.5f), realCOG.y / (totalSpace.y * 0.5f)) ;
            }

            private float GetCogAxis(float leftDelta, float leftWeight, float rightDelta, float rightWeight, float size, float totalSpace)
            {
                // Below 2 units of total weight the axis returns 0.5, the middle of 0..1, which
                // becomes 0 after GetCoG rescales it, as ComputeCoG gives the centre.
                if (leftWeight+rightWeight < 2)
                    return 0.5f;
                float leftPercentage = (leftDelta * size) / totalSpace;
                // The right plate occupies the far end of the span, for example size 0.5 with
                // total 1.2 gives 0.583..1.0.
                float rightPercentage = 1 - (size/totalSpace) + (rightDelta*(size / totalSpace));
                return Mathf.Lerp(leftPercentage, rightPercentage, rightWeight / (leftWeight + rightWeight));
            }

            /// <summary>
            /// Computing combined plateforms CoG from left and right plateforms.
            /// CoG (which comes from hardware) are between -1 and 1 band.
            /// Output CoG will be normalized between -1 and 1, with respect of space between the two plateforms.
            /// 
            /// goals : 1. Combine left and right center of gravity.
            /// 2. Normalize output
            /// 3. Create a virtual adjacent center of gravity based on platform size and position (respecting position)
            /// </summary>
            /// <param name="leftPlatformCoG"></param>
            /// <param name="rightPlatformCoG"></param>
            /// <returns></returns>
            internal Vector2 ComputeCoG(Vector2 leftPlatformCoG, float leftWeight, Vector2 rightPlatformCoG, float rightWeight)
            {                
                // A zero total weight returns the centre and avoids dividing by zero below.
                if (leftWeight + rightWeight == 0)
                    return Vector2.zero;

                Vector2 totalSpace = platformSize + new Vector2(Mathf.Abs(platformSpace.x), Mathf.Abs(platformSpace.y));

                //[0,1]x[0,1] Quad
                Vector2 cogL = (leftPlatformCoG + Vector2.one) / 2;
                Vector2 cogR = (rightPlatformCoG + Vector2.one) / 2;
                //Platform1
                float cogXL = (cogL.x * platformSize.x) / totalSpace.x;
                // The sign of the y spacing decides which plate sits forward, so it is aligned to
                // the 0 edge and the other plate to the 1 edge.
                float cogYL =
                    platformSpace.y >= 0 
                        ? (cogL.y * platformSize.y) / totalSpace.y
                        : 1 - ((1 - cogL.y) * platformSize.y) / totalSpace.y
                        ;
                //Platform2
                float cogXR =
                    (1 - ((1 - cogR.x) * platformSize.x) / totalSpace.x);
                float cogYR =
                    platformSpace.y <= 0
                        ? (cogR.y * platformSize.y) / totalSpace.y
                        : 1 - ((1 - cogR.y) * platformSize.y) / totalSpace.y
                        ;

                // The weighted average is mapped from 0..1 back to -1..1.
                return (new Vector2(cogXL, cogYL) * leftWeight + new Vector2(cogXR, cogYR) * rightWeight)
                    / (leftWeight + rightWeight) * 2 - Vector2.one;
            }
        }        

        [System.Serializable]
        public class KalmanSettings
        {
            public KalmanFilter.KalmanModel model = KalmanFilter.KalmanModel.CONSTANT_JERK;
            public float processNoise = 0.01f;
            public float confidenceMeasure = 0.00121f;
            public float timeCoefficient = 1;
        }        

        public virtual void Awake()
        {
            _threadStateMachine = new StateMachine(null);
        }

        public virtual void Update()
        {
            // Quits only when the machine has stopped on the Quitting state.
            if (!_threadStateMachine.IsRunning()
                && _threadStateMachine.GetStateID() == (int)State.Quitting)
            {                
                Application.Quit();
            }
        }

        /// <summary>
        /// Before to enable this script, please check if the platform dependencies are satisfied.
        /// </summary>
        public virtual void Activate() {}

        /// <summary>
        /// Warning : StateMachine._state and StateMachine thread value can be different (_state processed during duration of StateMachine.Process() )
        /// </summary>
        /// <returns></returns>
        public virtual State GetState()
        {
            if (_threadStateMachine == null
                || !_threadStateMachine.IsRunning())
                return State.Disabled;
            return (State)_threadStateMachine.GetStateID();
        }

        /// <summary>
        /// Zero the weight. If you want to compensate with a platform shift, you should
        /// move the platform by yourself.
        /// </summary>
        public virtual void Tare()
        {

        }

        /// <summary>
        /// Get CoG from hardware
        /// </summary>
        public virtual Vector2 GetCoG()
        {
            Debug.LogWarning("GetCoG isn't defined. Please create an override!");
            return Vector2.zero;
        }

        /// <summary>
        /// Get the weight in square cm
        /// </summary>
        public virtual float GetWeight()
        {
            Debug.LogWarning("GetWeight isn't defined. Please create an override!");
            // The return value is unused.
            GetState();
            return 0;
        }

        /// <summary>
        /// Convert relative CoG (from -1 to 1) to Real CoG in meter.
        /// </summary>
        public virtual Vector2 RealCoG(Vector2 relativeCoG)
        {
            Debug.LogWarning("RealCoG isn't defined. Please create an override!");
            return Vector2.zero;
        }

        /// <summary>
        /// Convert real CoG from meter format, to a Relative CoG (-1 to 1).
        /// </summary>
        /// <param name="realCoG"></param>
        /// <returns></returns>
        public virtual Vector2 RelativeCoG(Vector2 realCoG)
        {
            Debug.LogWarning("RelativeCoG isn't defined. Please create an override!");
            return Vector2.zero;
        }

        public virtual bool WantsToQuit()
        {
            return true;
        }
        public virtual void OnApplicationQuit() {}        
    }
}
