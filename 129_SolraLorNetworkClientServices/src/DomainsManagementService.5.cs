/*
 * Exposes host and domain maintenance to remote clients: deleting one offline host, purging every
 * offline host, and renaming a domain. Each member reads the domain and host managers from
 * ToolbarSiteDirectoryManager.Instance.AttachConfig on every access, so a per-session instance
 * keeps no state of its own. Outcomes come back as booleans or address arrays. The nested
 * descriptor exports the service through MEF.
 */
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

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        public const int Version = 1;

        private static readonly SeverityTraceSource Log
            = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

        private static DomainsManager Domains
        {
            get => ToolbarSiteDirectoryManager.Instance.AttachConfig.Domains;
        }

        private static HostsManager Hosts => ToolbarSiteDirectoryManager.Instance.AttachConfig.Hosts;

        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return Version;
        }

        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            var domain = Domains.GetDomain(new Address(hostId));
            // Any status other than Online counts as offline. An unknown host and an online host
            // both return false without logging.
            if (domain == null || domain.NetStatus == NetworkStatus.Online)
            {
                return false;
            }

            Log.TraceEvent(
                TraceEventType.Information, 0, "Deleting offline host \"{0}\".", domain.Name);

            var deregistered = Domains.Deregister(domain.Address);
            // True only when Deregister reports at least one removed domain.
            return deregistered.Any();
        }

        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            // Offline hosts are picked from the hosts manager, but removal goes through the
            // domains manager by address.
            var allOfflineHosts = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online)
                .ToArray();

            // An empty set returns an empty array before any logging or deregistration.
            if (allOfflineHosts.Length == 0)
            {
                return new Address[0];
            }

            Log.TraceEvent(TraceEventType.Information, 0,
                "Deleting offline hosts {0}.", allOfflineHosts.Select(host => host.Name).AsString(false, true));

            var offlineHostAddresses = allOfflineHosts.Select(host => host.Address).ToArray();

            var deregisteredDomains = Domains.Deregister(offlineHostAddresses);

            // Returns the addresses that were actually deregistered, which can be fewer than the
            // offline addresses requested.
            return deregisteredDomains.Select(domain => domain.Address).ToArray();
        }

        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            var domain = Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            Log.TraceEvent(TraceEventType.Information,
                0, "Setting domain {0} name to \"{1}\".", Domains.Lookup(domain.Address), name);
            domain.Name = name;
            // The name is read back after assignment, so if the setter alters or ignores the value
            // the call reports false.
            return domain.Name == name;
        }

        /// <summary>
        /// Exported through MEF as IDescribesService, pairing this service class with its contract.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor
            : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
        {
        }
    }
}
