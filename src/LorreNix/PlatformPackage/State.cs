namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// States a device reports, as the ids of its state machine. The seat's research reports
    /// Connect, which is the same state as Searching, so the panels show it as searching.
    /// </summary>
    public enum State
    {
        Disabled = 0,
        Disconnected = 1,
        Searching = 2,
        Connect = Searching,
        Initialization = 3,
        Running = 4,
        ConnectionLost = 5,
        Closing = 6,
        Idle = 7,
        EmergencyStop = 8,
        NotPresent = 9,
        ShutDown = 10,
        Quitting = 11
    }
}
