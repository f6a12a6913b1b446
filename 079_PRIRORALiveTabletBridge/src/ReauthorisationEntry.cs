/*
 * Pairs a tablet command with an expiry countdown. ResetExpiryCountdown stamps the current local
 * time, and HasExpired reports true once more than the given number of seconds has passed since
 * that stamp.
 */
using System;
using PRIRORA.NetworkTypes.TabletBridge;

namespace PRIRORA.LiveTabletBridge
{
    class ReauthorisationEntry
    {
        private DateTime m_expiryCountdownStartTime;
        private readonly int m_expiryCountdownTimeSecs;

        public TabletCommandValueEventArgs Command { get; private set; }

        public ReauthorisationEntry(TabletCommandValueEventArgs command, int expiryCountdownTimeSecs)
        {
            Command = command;
            m_expiryCountdownTimeSecs = expiryCountdownTimeSecs;
        }

        public void ResetExpiryCountdown()
        {
            m_expiryCountdownStartTime = DateTime.Now;
        }

        /// <summary>
        /// Until ResetExpiryCountdown is first called, the start time is DateTime.MinValue, so this
        /// returns true.
        /// </summary>
        public bool HasExpired()
        {
            return DateTime.Now.Subtract(m_expiryCountdownStartTime).TotalSeconds > m_expiryCountdownTimeSecs;
        }
    }
}
