/*
 * Exposes remote operations, one service object per session, for deleting offline hosts and
 * renaming domains. Each call reaches the shared DomainsManager or HostsManager through
 * ClientServicesBootstrap.Instance at the time of the call. It finds the domain by address and
 * reports the outcome as a boolean or as the addresses actually removed. The nested Descriptor is
 * exported as IDescribesService, which pairs this class with its contract for discovery.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;


namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService> { }
        #region Constants
        /// <summary>
        /// Kept equal to the literal returned by DomainsManagementServiceVersion; changing one does
        /// not change the other.
        /// </summary>
        public const int Version = 1;
        #endregion

        #region Private Members
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);
        /// <summary>
        /// Read on every call rather than stored, so it always follows the bootstrap's current
        /// manager.
        /// </summary>
        private static DomainsManager Domains
        {
            get
            {
                return ClientServicesBootstrap.Instance.NetworkManager.Domains;
            }
        }
        private static HostsManager Hosts
        {
            get
            {
                return ClientServicesBootstrap.Instance.NetworkManager.Hosts;
            }
        }
        #endregion

        #region IDomainsManagementService Members.
        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return 1;
        }
        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            Domain domain = Domains.GetDomain(new Address(hostId));
            // Only an Online domain is refused; a domain in any other status counts as offline and
            // may be deleted. An unknown host ID also gives false.
            if ((domain == null) || (domain.NetStatus == NetworkStatus.Online))
            {
                return false;
            }
            Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", domain.Name);
            // True when Deregister returns at least one domain, false when it returns none.
            return Domains.Deregister(new [] { domain.Address }).Any();
        }
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            // Offline here means any status other than Online.
            Host[] hosts = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online).ToArray();
            if (hosts.Length == 0)
            {
                // With nothing offline, an empty array is returned, not null, and nothing is
                // logged or deregistered.
                return new Address[0];
            }
            Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline hosts {0}.", hosts.Select(host => host.Name).AsString(false, true, " "));
            Address[] addresses = hosts.Select(host => host.Address).ToArray();
            // Only the addresses of the domains Deregister returns are reported, not every address
            // that was requested.
            return Domains.Deregister(addresses).Select(domain => domain.Address).ToArray();
        }
        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            Domain domain = Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }
            // The looked-up name is used only in the log message below.
            DomainName domainName = Domains.Lookup(domain.Address);
            Log.TraceEvent(TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".", domainName, name);
            domain.Name = name;
            // Success is judged by reading Name back, so false means it did not come back equal to
            // the requested value.
            return domain.Name == name;
        }
        #endregion
    }
}
