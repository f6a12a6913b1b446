namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Enumerates the various message types supported by <see cref="MsgDisplay"/>'s messaging
    /// functions.
    /// </summary>
    public enum MsgDisplayType
    {
        /// <summary>
        /// Used internally to store the original value passed to a <see cref="MsgDisplay.Set"/> method
        /// making it possible to reconstitute it as either an empty or null string when it is
        /// displayed per the <see cref="MsgDisplayType.Default"/> type.
        /// </summary>
        UnSet = 0,
        /// <summary>
        /// Used to display messages when <see cref="MsgDisplayType"/> is unspecified.  A
        /// null or empty string when using this will result in the message bar text being
        /// removed for its <see cref="MsgDisplay.DefaultDelayTime"/>.
        /// </summary>
        Default,
        /// <summary>
        /// Used to display Warning messages.
        /// </summary>
        Warning,
        /// <summary>
        /// Used to display Error messages.
        /// </summary>
        Error,
        /// <summary>
        /// Indicates the message should not time out.
        /// </summary>
        Persistent,
        /// <summary>
        /// Used to display Debug messages - warning only.
        /// </summary>
        Debug,
        /// <summary>
        /// Used to handle Debug messages - error.
        /// </summary>
        DebugError
    }
}
