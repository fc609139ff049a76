namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Runs one state at a time on a device thread. Process runs one pass of the current state;
    /// when that pass returns another state, the old one exits and the new one enters. A Stop
    /// ends the machine and keeps its id, which GetStateID then reports. A machine built with no
    /// state is not running.
    /// </summary>
    public class StateMachine
    {
        public abstract class State
        {
            public virtual void Enter() { }

            /// <summary>
            /// Returns the state for the next pass; returning itself keeps the machine here.
            /// </summary>
            public virtual State Process()
            {
                return this;
            }

            public virtual void Exit() { }

            public abstract int GetStateID();
        }

        /// <summary>
        /// Ends the machine with the given id.
        /// </summary>
        public class Stop : State
        {
            private int _id;

            public Stop(int id)
            {
                _id = id;
            }

            public override int GetStateID()
            {
                return _id;
            }
        }

        // Read from the main thread while the device thread processes, hence volatile.
        private volatile State _state;

        public StateMachine(State initialState)
        {
            _state = initialState;
            if (_state != null)
                _state.Enter();
        }

        public void Process()
        {
            if (!IsRunning())
                return;

            State next = _state.Process();
            if (next != _state)
            {
                _state.Exit();
                _state = next;
                next.Enter();
            }
        }

        public bool IsRunning()
        {
            State state = _state;
            return state != null && !(state is Stop);
        }

        /// <summary>
        /// The current state's id, the Stop's id once stopped, and -1 for a machine with no state.
        /// </summary>
        public int GetStateID()
        {
            State state = _state;
            return state != null ? state.GetStateID() : -1;
        }
    }
}
