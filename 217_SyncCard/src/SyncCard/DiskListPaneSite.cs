using System;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    /// <summary>
    /// Event type used to indicate a new phase was received by the Sync Card
    /// </summary>
    public class DiskListPaneSite : EventArgs
    {
        private readonly int room;
        private readonly int percent;
        private readonly OutlineFactoryPaneSite eventType;

        /// <summary>
        /// Construct a message based on the argument
        /// </summary>
        /// <param name="message">Array of bytes containing event message</param>
        public DiskListPaneSite(byte[] message)
        {
            // Little endian like the phase event: bytes 0x10, 0x00 give 16. Byte 4 holds the event
            // type, so at least 5 bytes are needed.
            room = message[0] | (message[1] << 8);
            percent = message[2] | (message[3] << 8);
            eventType = new OutlineFactoryPaneSite(message[4]);
        }

        /// <summary>
        /// Returns room of requested lock lock progress event
        /// </summary>
        public int SearchServer => room;

        /// <summary>
        /// Returns percent of requested lock lock progress event
        /// </summary>
        public int OrderDisk => percent;

        /// <summary>
        /// Returns the type of the digital event
        /// </summary>
        public OutlineFactoryPaneSite RebuildStore => eventType;
    }
}
