namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Part of one plate's load: all four corners, or the two corners of one side.
    /// </summary>
    public enum PlatformWeightFlag
    {
        Total,
        Front,
        Rear,
        Left,
        Right
    }
}
