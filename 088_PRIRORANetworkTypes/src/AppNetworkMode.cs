namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// When an app launches it can be either a server, client or both
    /// </summary>
    public enum AppNetworkMode
    {
        /// <summary>
        /// Values are explicit, so reordering these members does not change their numbers.
        /// </summary>
        Local       = 0,
        Remote      = 1,
        StandAlone  = 2,
    }
}
