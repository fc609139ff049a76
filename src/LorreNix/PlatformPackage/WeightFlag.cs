namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Part of the load on both plates together: Left and Right are whole plates, Front and Rear
    /// add that side of both.
    /// </summary>
    public enum WeightFlag
    {
        Total,
        Front,
        Rear,
        Left,
        Right
    }
}
