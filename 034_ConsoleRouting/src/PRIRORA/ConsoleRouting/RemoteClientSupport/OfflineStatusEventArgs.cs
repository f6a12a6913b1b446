/*
 * Carries a host ID and whether that host is offline. Both values are set once in the constructor,
 * because their setters are private.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    public class OfflineStatusEventArgs : EventArgs
    {
        private HostID hostId;
        /// <summary>
        /// True means offline. The offline status handler sets it to true only when the network
        /// status is Offline.
        /// </summary>
        private bool offlineStatus;

        public OfflineStatusEventArgs(HostID hostId, bool offlineStatus)
        {
            this.HostId = hostId;
            this.OfflineStatus = offlineStatus;
        }

        public HostID HostId
        {
            get { return this.hostId; }
            private set { this.hostId = value; }
        }

        public bool OfflineStatus
        {
            get { return this.offlineStatus; }
            private set { this.offlineStatus = value; }
        }
    }
}
