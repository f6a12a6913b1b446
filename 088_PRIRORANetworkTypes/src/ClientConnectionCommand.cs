namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Host can optionally add a command to any connection ACK and this requests
    /// the server or client app to exit.
    /// </summary>
    public enum ClientConnectionCommand
    {
        /// <summary>
        /// None is 0, so an acknowledgement carrying no command reads as None.
        /// </summary>
        None = 0,
        Disconnect = 1,
        Accept = 2,
        // Ban and Unban are told apart by the connectivity code's own cases; no file gives their values.
        Ban = 3,
        Unban = 4
    }
}
