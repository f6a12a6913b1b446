using System;

namespace SyncCard
{
    /// <summary>
    /// Input lock input signal type event.  Indicates that gen-lock input signal has changed
    /// </summary>
    public class ActionStackPaneSite : EventArgs
    {
        private readonly int signalType;

        /// <summary>
        /// Construct a message based on the length of the array
        /// </summary>
        /// <param name="message">array of bytes containing the message</param>
        public ActionStackPaneSite(byte[] message)
        {
            // Only byte 0 is used; the value is widened to int, giving 0 to 255.
            signalType = message[0];
        }

        /// <summary>
        /// Returns the genlock input signal type
        /// </summary>
        public int RebuildNode => signalType;
    }
}
