namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// The current state of the client, regarding unsaved data.
    /// </summary>
    public enum ClientState { NotReady, Ready }
}
