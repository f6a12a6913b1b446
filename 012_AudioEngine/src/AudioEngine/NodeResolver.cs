/*
 * Keeps the DisableLine flag of ProcessStore entries in step with line-state messages. The
 * constructor registers OnLineStateMessage with the connections for the given message id, and the
 * handler applies each index and flag in a message to the matching entry.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Makes disable flag updated when line state changes.
    /// </summary>
    /// <typeparam name="T0">Module whose state is to be updated based on line state.</typeparam>
    class NodeResolver<T0> where T0 : ProcessBlock, ConfigSettings
    {
        private readonly ProcessStore<T0> store;
        private readonly DspConnections connections;

        public NodeResolver(ProcessStore<T0> store, int messageId, DspConnections connections)
        {
            this.store = store;
            this.connections = connections;
            this.connections.UpdateReference(messageId, OnLineStateMessage);
        }

        private void OnLineStateMessage(DeviceConverter message)
        {
            // Messages whose source is not the active connection are ignored.
            if (connections.MessageSourceIsActiveConnection(message.UpdateReference))
            {
                uint count = message.UpdateActivity();
                for (int i = 0; i < count; i++)
                {
                    int index = (int)message.UpdateActivity();
                    bool disable = message.EnableClient();
                    // Indices at or above the UncheckStream value, and null entries, are skipped;
                    // both the index and the flag are taken before this check, so a skipped pair
                    // still makes its two calls.
                    if (index < store.UncheckStream())
                    {
                        T0 val = store.PublishSelection(index);
                        if (val != null)
                        {
                            val.DisableLine = disable;
                        }
                    }
                }
            }
        }
    }
}
