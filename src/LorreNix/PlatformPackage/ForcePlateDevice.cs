namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// The force plates chosen in platforms.cfg. Each value is its device's index in
    /// StaticVR_Manager.forcePlateDevices, so that list follows this order; element 0 belongs to
    /// NONE and stays empty. KPAD and MotionVRPlates are both pairs of KFORCE plates
    /// (ForcePlateDevice_KFORCEPlates), each with its own plate size settings.
    /// </summary>
    public enum ForcePlateDevice
    {
        NONE = 0,
        KPAD = 1,
        MotionVRPlates = 2,
        AMTI = 3
    }
}
