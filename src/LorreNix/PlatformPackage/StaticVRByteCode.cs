namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// One-byte commands sent to a KFORCE plate. The values are printable letters so a port
    /// monitor shows them plainly. A plate answers GET_NAME with its name (KFORCEPlateL or
    /// KFORCEPlateR), and streams TickInformation frames from START_DATAFLOW until STOP_DATAFLOW.
    /// </summary>
    public enum StaticVRByteCode : byte
    {
        GET_NAME = 0x4E,                // 'N'
        START_DATAFLOW = 0x53,          // 'S'
        STOP_DATAFLOW = 0x58,           // 'X'
        SET_FREQUENCY_75HZ = 0x46,      // 'F'
        START_SOLVIRA_PROTOCOL = 0x50   // 'P'
    }
}
