namespace SolteRen.ConMon
{
    /// <summary>
    /// Disconnected = 0 is what a default-initialised field holds.
    /// </summary>
    public enum ClientState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        ReconnectPending = 3
    }
}
