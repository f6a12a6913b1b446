namespace PRIRORA.NetworkTypes.MsgAssignerArgs
{
    /// <summary>
    /// Durations for main GUI status messages.
    /// </summary>
    public enum StatusMessageDuration
    {
        /// <summary>
        /// Persistent is pinned to zero, so an unset duration field gives a message that does not
        /// time out.
        /// </summary>
        Persistent = 0,
        Short,
        Standard,
        Long
    }
}
