using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Report the busy status of the server so we can throttle requests, even
    /// in a headless setup.
    /// </summary>
    public enum CommandMode
    {
        /// <summary>
        /// Idle is 0. Every other value is a busy state.
        /// </summary>
        Idle,
        BusyLoadingOrClearing,
        BusySaving,
        BusyShuttingDown,
    }
}
