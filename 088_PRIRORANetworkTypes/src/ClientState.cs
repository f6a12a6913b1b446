namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Reports the state of the client to the surface
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// NotReady is 0, so a client whose state is unset reads as not ready.
        /// </summary>
        NotReady,
        Ready
    }
}
