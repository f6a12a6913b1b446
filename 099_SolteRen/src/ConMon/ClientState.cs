namespace SolteRen.ConMon
{
    /// <summary>
    /// NoConnection = 0 is what a default-initialised field holds.
    /// </summary>
    public enum ClientState
    {
        NoConnection = 0,
        Connecting = 1,
        Connected = 2,
        ReconnectPending = 3
    }
}
