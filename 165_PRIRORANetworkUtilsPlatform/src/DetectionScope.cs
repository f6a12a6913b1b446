namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Describes the scope of adapter detection to be used by AdapterDetection instances.
    /// </summary>
    public enum DetectionScope
    {
        /// <summary>
        /// Detect only physical LAN adapters.
        /// </summary>
        LanOnly = 0,

        /// <summary>
        /// Detect all available adapters.
        /// </summary>
        All = 1,
    }
}
