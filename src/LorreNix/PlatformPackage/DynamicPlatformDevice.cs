namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// The seat chosen in platforms.cfg. Each value is its device's index in
    /// MotionVR_Manager.dynamicPlatformDevices, so that list follows this order; element 0 belongs
    /// to NONE and stays empty. NONE is 0 so that a missing configuration chooses no device.
    /// </summary>
    public enum DynamicPlatformDevice
    {
        NONE = 0,
        MotionSystem = 1,
        MotionVR = 2,
        MotionVRPlus = 3
    }
}
