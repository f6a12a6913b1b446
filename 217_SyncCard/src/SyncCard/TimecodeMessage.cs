namespace SyncCard
{
    /// <summary>
    /// Decides whether a message is taken, sends it, and resolves it for a device.
    /// </summary>
    public interface ISyncCardMessageHandler
    {
        /// <param name="message">The message to check.</param>
        bool Accepts(SyncCardTxMessage message);
        /// <param name="message">The message to send.</param>
        bool Send(SyncCardTxMessage message);
        /// <param name="message">The message to resolve.</param>
        /// <param name="deviceId">The device ID portion of the message.</param>
        LineTreeServerLayout Resolve(SyncCardTxMessage message, byte deviceId);
    }

    /// <summary>
    /// Four channels, numbered zero to three.
    /// </summary>
    public enum SyncCardChannel : int
    {
        Channel0 = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3
    }
}
