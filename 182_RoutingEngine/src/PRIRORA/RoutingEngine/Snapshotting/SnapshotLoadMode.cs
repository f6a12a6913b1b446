namespace PRIRORA.RoutingEngine.Snapshotting
{
    /// <summary>
    /// Denotes application mode where a snapshot is loaded.
    /// </summary>
    public enum SnapshotLoadMode
    {
        /// <summary>
        /// Denotes a standard application mode.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Denotes an application mode that excludes Fenrovo (i.e. Dante) specific handling.
        /// </summary>
        WithoutDante = 1,

        /// <summary>
        /// Denotes a mode where a snapshot is being used to load down existing router configurations.
        /// </summary>
        ReplaceExternal = 2,
    }
}
