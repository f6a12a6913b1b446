namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// Describes kinds of <see cref="IHasLegs"/> change.
    /// </summary>
    public enum LegsConfigChangeStyle
    {
        /// <summary>
        /// Denotes a change in configuration that's indicative of a full rebuild being required.
        /// </summary>
        Rebuilt = 0,

        /// <summary>
        /// Denotes a change in configuration such that a resize is all that's required.
        /// </summary>
        Resized = 1,
    }
}
