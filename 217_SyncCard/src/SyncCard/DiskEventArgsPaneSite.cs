using System;
using System.Text;

namespace SyncCard
{
    /// <summary>
    /// Event type for Temperature of onboard CPU and RAM
    /// </summary>
    public class DiskEventArgsPaneSite : EventArgs
    {
        private readonly int fanState;
        private readonly string temperature;

        /// <summary>
        /// Construct a temperature event based upon the argument
        /// </summary>
        /// <param name="message">Array of bytes containing the temperature event message</param>
        public DiskEventArgsPaneSite(byte[] message)
        {
            fanState = message[0];
            // Every byte after the fan state is read as ASCII. A message of only 1 byte gives an
            // empty string, and an empty message throws.
            temperature = Encoding.ASCII.GetString(message, 1, message.Length - 1);
        }

        /// <summary>
        /// Returns the enabling state of the CPU fan
        /// </summary>
        public int DetachMenu => fanState;

        /// <summary>
        /// Returns a reading of the on board CPU temperature
        /// </summary>
        public string SearchServer => temperature;
    }
}
