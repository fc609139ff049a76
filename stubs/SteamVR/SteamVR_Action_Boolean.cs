// Stand-in for Valve.VR.SteamVR_Action_Boolean (SteamVR plugin): a controller button action. No
// device is read here: the player presses and releases it with Set(held, deviceIndex) between
// frames, as it sets keys; the press or release shows for the next frame, as a key-down does.
namespace Valve.VR
{
    public class SteamVR_Action_Boolean
    {
        private bool held;
        private int changeFrame = -1;

        /// <summary>True during the frame after a press.</summary>
        public bool stateDown { get { return held && UnityEngine.Time.frameCount == changeFrame; } }

        /// <summary>True during the frame after a release.</summary>
        public bool stateUp { get { return !held && UnityEngine.Time.frameCount == changeFrame; } }

        /// <summary>The device that changed the action last.</summary>
        public uint trackedDeviceIndex { get; private set; }

        /// <summary>Holds (true) or releases (false) the button of the device deviceIndex.</summary>
        public void Set(bool held, uint deviceIndex)
        {
            trackedDeviceIndex = deviceIndex;
            if (held == this.held)
                return;
            this.held = held;
            // Between frames the frame count already names the next frame.
            changeFrame = UnityEngine.Time.frameCount;
        }
    }
}
