using System;
using System.Text;

namespace SyncCard
{
    /// <summary>
    /// type of message which contains GPI input state information
    /// </summary>
    public class PathInvokerPaneSite : EventArgs
    {
        private readonly int phase;
        private readonly string reason;

        /// <summary>
        /// Construct a message based on the array
        /// </summary>
        /// <param name="message">array of bytes containing the message</param>
        public PathInvokerPaneSite(byte[] message)
        {
            // Needs at least 8 bytes: a two byte little endian phase, then exactly 6 ASCII
            // characters for the reason.
            phase = message[0] | (message[1] << 8);
            reason = Encoding.ASCII.GetString(message, 2, 6);
        }

        /// <summary>
        /// Returns phase of requested gpi input state event event
        /// </summary>
        public int DetachMenu => phase;

        /// <summary>
        /// Returns the reason for the gpi input state event event
        /// </summary>
        public string SearchServer => reason;
    }
}
