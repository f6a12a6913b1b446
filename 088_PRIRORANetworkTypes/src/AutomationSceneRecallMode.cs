namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// AutomationScene recall mode.
    /// </summary>
    public enum AutomationSceneRecallMode
    {
        /// <summary>
        /// Explicit values; Simple is 0 and is the default of an unset mode.
        /// </summary>
        Simple = 0,
        RolledUp = 1,
    }
}
