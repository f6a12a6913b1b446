namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Whether a grouping is built for normal use or locked against being replaced.
    /// </summary>
    public enum GenericGroupingPurpose
    {
        /// <summary>
        /// the function is used normally
        /// </summary>
        Normal,

        /// <summary>
        /// the function is locked against new instances of the same grouping type being built - used when we need to use our function both in a normal manner and as a member of a group or other structure - i.e. bound to an assignment on a console and meshed with a higher level
        /// function
        /// </summary>
        FormatLocked
    }
}
