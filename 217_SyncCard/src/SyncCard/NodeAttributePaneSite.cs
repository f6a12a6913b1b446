using System;

namespace SyncCard
{
    /// <summary>
    /// Event type used to indicate the state of personality events.
    /// Personality events include the state of password set events and power
    /// on events.
    /// </summary>
    public class NodeAttributePaneSite : EventArgs
    {
        private readonly AssistantServicePaneSite personalityEvent;

        /// <summary>
        /// Construct a message based on the argument
        /// </summary>
        /// <param name="message">Array of bytes containing a personality event message</param>
        public NodeAttributePaneSite(byte[] message)
        {
            // Only the first byte is read; any more bytes are ignored, and an empty message
            // throws.
            personalityEvent = new AssistantServicePaneSite(message[0]);
        }

        /// <summary>
        /// Returns the type of personality event
        /// </summary>
        public AssistantServicePaneSite RebuildNode => personalityEvent;
    }
}
