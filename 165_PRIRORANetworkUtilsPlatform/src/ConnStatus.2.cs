namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Connection Status of an adapter hardware instance.
    /// </summary>
    public enum ConnStatus
    {
        /// <summary>
        /// The media is disconnected.
        /// </summary>
        Disconnected = 0,

        /// <summary>
        /// The media is connecting.
        /// </summary>
        Connecting = 1,

        /// <summary>
        /// The media is connected.
        /// </summary>
        Connected = 2,

        /// <summary>
        /// The media is disconnecting.
        /// </summary>
        Disconnecting = 3,

        /// <summary>
        /// The hardware is not present.
        /// </summary>
        HardwareNotPresent = 4,

        /// <summary>
        /// The hardware is disabled.
        /// </summary>
        HardwareDisabled = 5,

        /// <summary>
        /// The hardware is malfunctioning.
        /// </summary>
        HardwareMalfunction = 6,

        /// <summary>
        /// The media is disconnected.
        /// </summary>
        MediaDisconnected = 7,

        /// <summary>
        /// NIC is authenticating
        /// </summary>
        Authenticating = 8,

        /// <summary>
        /// NIC authentication succeeded
        /// </summary>
        AuthenticationSucceeded = 9,

        /// <summary>
        /// NIC Authenticated fails
        /// </summary>
        AuthenticationFailed = 10,

        /// <summary>
        /// There is a problem with a specified IP address
        /// </summary>
        InvalidAddress = 11,

        /// <summary>
        /// Authentication credentials required by NIC
        /// </summary>
        CredentialsRequired = 12,

        /// <summary>
        /// Unknown
        /// </summary>
        OtherUnknown = 65535,
    }
}
