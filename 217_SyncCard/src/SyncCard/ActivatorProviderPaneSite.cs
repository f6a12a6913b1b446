using System;

namespace SyncCard
{
    /// <summary>
    /// type of message which sets GPI Output's
    /// </summary>
    public class ActivatorProviderPaneSite : EventArgs
    {
        private readonly byte gpiNumber;
        private readonly byte[] gpiStates;

        /// <summary>
        /// Construct a message based on the array
        /// </summary>
        /// <param name="message">array of bytes with the message</param>
        public ActivatorProviderPaneSite(byte[] message)
        {
            // The message must hold at least 9 bytes: the GPI number, then 8 state bytes, which
            // give 64 bits.
            gpiNumber = message[0];
            gpiStates = new byte[8];

            for (var i = 0; i < 8; i++)
            {
                gpiStates[i] = message[i + 1];
            }
        }

        /// <summary>
        /// Return number of GPI affected by this message
        /// </summary>
        public byte DetachMenu => gpiNumber;

        /// <summary>
        /// Return new state of all 64 GPI's
        /// </summary>
        public byte[] SearchServer => gpiStates;
    }
}
