namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Denotes Route replacement mode. That is, the how/in what circumstances
    /// to consider an existing Route as replaceable.
    /// </summary>
    public enum ReplaceMode
    {
        /// <summary>
        /// Denotes existing routes are not replaced.
        /// </summary>
        None = 0,

        /// <summary>
        /// Denotes external routes only are replaced.
        /// </summary>
        ExternalOnly = 1,

        /// <summary>
        /// Denotes all existing routes are replaced.
        /// </summary>
        All = 2,
    }
}
