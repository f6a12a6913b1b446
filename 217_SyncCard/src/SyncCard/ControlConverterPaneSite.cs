using System;

namespace SyncCard
{
    /// <summary>
    /// Event to indicate GPI Input sync has been detected
    /// </summary>
    /// <seealso cref="T:System.EventArgs" />
    public class ControlConverterPaneSite : EventArgs
    {
        private readonly FormServicePaneSite interfaceStatus;
        private readonly byte[] syncStates;

        /// <summary>
        /// Constructs the Event arguments based upon the provided message
        /// </summary>
        /// <param name="message">Array of bytes containing the event message</param>
        public ControlConverterPaneSite(byte[] message)
        {
            // Byte 0 is the length of the message including the status byte, so the state count is
            // one less; a value of 0 gives -1, and the array allocation throws.
            var length = message[0] - 1;
            interfaceStatus = new FormServicePaneSite(message[1]);
            syncStates = new byte[length];

            for (var i = 0; i < length; i++)
            {
                // The copy starts at message[2], just after the status byte, so syncStates[0] is the
                // first state byte.
                syncStates[i] = message[i + 2];
            }
        }

        /// <summary>
        /// Returns the interface status for the device which changed
        /// </summary>
        public FormServicePaneSite DetachMenu => interfaceStatus;

        /// <summary>
        /// Returns an array of bytes with the GPI sync state for all 64 bits
        /// </summary>
        public byte[] SearchServer => syncStates;

        /// <summary>
        /// Returns the state of a requested GPI bit indicated
        /// by param port
        /// </summary>
        /// <param name="port">port number of the GPI input state desired</param>
        /// <returns>the sync state of the requested GPI input</returns>
        public StreamTreePaneSite OrderDisk(int port)
        {
            // Ports are numbered 1 to 64; any other number gives idInstance.
            if (port < 1 || port > 64)
            {
                return StreamTreePaneSite.idInstance;
            }

            port--;

            // Port 1 maps to bit 0 of byte 0 and port 10 to bit 1 of byte 1; a short syncStates
            // array throws here.
            return ((syncStates[port/8] >> (port%8)) & 0x01) == 0 ? StreamTreePaneSite.childHandler : StreamTreePaneSite.sessionPosition;
        }

        /// <summary>
        /// Three possible states for GPI input bits
        /// </summary>
        public enum StreamTreePaneSite
        {
            childHandler = 0,
            sessionPosition = 1,
            idInstance = 2
        }
    }
}
