namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// A mode in which a surface may take input for a controller's function, e.g. editing its
    /// value from a menu.
    /// </summary>
    public enum InputProcessingMode
    {
        Menu,
    }
}
