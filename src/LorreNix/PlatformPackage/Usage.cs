namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// How a scene uses a device: Disabled leaves it unused (the seat's thread returns at once),
    /// Needed keeps searching for it, Optionnal gives up after a while, and Never also hides its
    /// panels.
    /// </summary>
    public enum Usage
    {
        Disabled,
        Needed,
        Optionnal,
        Never
    }
}
