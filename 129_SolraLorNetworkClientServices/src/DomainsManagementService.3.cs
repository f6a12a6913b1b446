/*
 * A per-session WCF service for managing network domains and hosts: it reports its version,
 * deletes one offline host, purges every offline host, and renames a domain. Each operation
 * reaches the shared DomainsManager and HostsManager through the static activator context. Each
 * one names the calling thread for debugging and clears that name in finally. Exceptions are
 * logged and turned into false or an empty array, so they are never passed to the client.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;

using PRIRORA.NetworkUtils.Platform;

using PRIRORA.RemotingFramework;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices {
    /// <summary>
    /// PerSession gives each client session its own service instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService {

        public const int ServiceVersion = 1;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

        /// <summary>
        /// Both this and Hosts are read from the activator context on every access, not cached.
        /// </summary>
        private static DomainsManager Domains { get { return ActivatorContextSymbolSite.Instance.PrintImage.Domains; } }

        private static HostsManager Hosts { get { return ActivatorContextSymbolSite.Instance.PrintImage.Hosts; } }

        /// <summary>
        /// Exported through MEF under the IDescribesService contract, pairing this service type
        /// with its interface.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService> { }

        int IDomainsManagementService.DomainsManagementServiceVersion() {
            return ServiceVersion;
        }

        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId) {
            try {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.DeleteOfflineHost");
                var d = Domains.GetDomain(new Address(hostId));
                // Returns false when no domain exists at the host's address or when that domain is
                // online, so only non-online hosts are removed.
                if (d == null || d.NetStatus == NetworkStatus.Online)
                    return false;
                Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", d.Name);
                // True only if Deregister reports at least one removed domain.
                return Domains.Deregister(new[] { d.Address }).Any();
            } catch (Exception e) {
                Log.TraceEvent(TraceEventType.Error, 0, String.Format("DeleteOfflineHost: Encountered exception {0}", e));
            } finally {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        Address[] IDomainsManagementService.PurgeOfflineHosts() {
            try {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.PurgeOfflineHosts");
                // Any status other than Online counts as offline.
                var offlineHosts = (from host in Hosts.AllHosts where host.NetStatus != NetworkStatus.Online select host).ToArray();
                // Returning early skips both the log line and a Deregister call with no addresses.
                if (offlineHosts.Length == 0)
                    return Array.Empty<Address>();

                Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline hosts {0}.", (from host in offlineHosts select host.Name).AsString(false, true, " ", null, null));
                var hostAddresses = (from host in offlineHosts select host.Address).ToArray();
                // The result lists the addresses Deregister reports as removed, which need not
                // match every requested address.
                return (from domain in Domains.Deregister(hostAddresses) select domain.Address).ToArray();
            } catch (Exception e) {
                Log.TraceEvent(TraceEventType.Error, 0, String.Format("PurgeOfflineHosts: Encountered exception: {0}", e));
            } finally {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<Address>();
        }

        bool IDomainsManagementService.SetDomainName(Address address, string newName) {
            try {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.SetDomainName");
                var domain = Domains.GetDomain(address);
                if (domain == null)
                    return false;

                // The looked-up name is used only in the log message.
                var name = Domains.Lookup(domain.Address);
                Log.TraceEvent(TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".", name, newName);
                domain.Name = newName;
                // Reading Name back returns false when the setter rejects or changes the value.
                return domain.Name == newName;
            } catch (Exception e) {
                Log.TraceEvent(TraceEventType.Error, 0, String.Format("SetDomainName: Encountered exception: {0}", e));
            } finally {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

    }
}
