using System;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO {
    /// <summary>
    /// Raises events when the offline status of a host changes
    /// </summary>
    public class OfflineStatusHandler {
        public event EventHandler OfflineStatusChanged;

        private OfflineStatusHandler() {
            NetManager.Domains.DomainNetworkStatusChanged += HandleDomainNetworkStatusChanged;
        }

        protected virtual void OnOfflineStatusChanged(PRIRORA.ConsoleRouting.RemoteClientSupport.OfflineStatusEventArgs e) {
            this.OfflineStatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns whether the specified host is offline
        /// </summary>
        /// <param name="hostId">ID of host</param>
        public bool IsHostIdOffline(HostID hostId) {
            var hostDomain = NetManager.Domains.GetDomain(new Address(hostId));
            // A host with no known domain counts as online, so unknown hosts never report offline.
            return (hostDomain != null && hostDomain.NetStatus != NetworkStatus.Online);
        }

        private void HandleDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e) {
            PriroraAssert.Assert(e != null);

            // Only addresses that name a set host raise the event; other domain addresses are
            // ignored.
            if (e.Id.IsHostID && e.Id.HostID.IsSet)
            {
                // Send event: Client offline status changed
                this.OnOfflineStatusChanged(new PRIRORA.ConsoleRouting.RemoteClientSupport.OfflineStatusEventArgs(e.Id.HostID, e.Status == NetworkStatus.Offline ? true : false));
            }
        }

        #region Singleton

        /// <summary>
        /// Lazy creation builds the single instance once, and its constructor subscribes to domain
        /// status changes only on first access to Instance.
        /// </summary>
        private static readonly Lazy<OfflineStatusHandler> instance = new Lazy<OfflineStatusHandler>(() => new OfflineStatusHandler());

        /// <summary>
        /// Retrieves the current instance of the offline status handler
        /// </summary>
        public static OfflineStatusHandler Instance {
            get { return instance.Value; }
        }

        /// <summary>
        /// Retrieves the instance of NetManager
        /// </summary>
        public NetManager NetManager {
            // The property shares its name with the NetManager type, so NetManager.Instance here
            // resolves to the type's static member.
            get { return NetManager.Instance; }
        }

        #endregion
    }
}
