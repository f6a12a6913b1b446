namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This notifies the client/client remote of the operation status of its client/host request
    /// </summary>
    public enum ClientConnectionStatus
    {
        /// <summary>
        /// These default values are explicit because the enum is transferred over short/int and its delacration should not be changed accidentally
        /// </summary>
        UnSet                    = 0,
        JoinedAwaitingPassword   = 1,
        AwaitingAuthorisation    = 2,
        ConnectedOk              = 3,
        /// <summary>
        /// Faulted (4) and Disconnected (5) are the two terminal states. A check for an ended
        /// connection has to test both.
        /// </summary>
        Faulted                  = 4,     // Terminal , may be reconnectable ( if seriously broken , indicates a non-configurable failure )
        Disconnected             = 5,     // Terminal , may be reconnectable ( if disconnected by host )
    }
}
