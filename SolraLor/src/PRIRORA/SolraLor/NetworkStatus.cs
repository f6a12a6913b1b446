namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Whether a domain (and the host it belongs to) can be reached on the network.
    /// </summary>
    public enum NetworkStatus
    {
        Offline = 0,
        Online = 1,
    }
}
