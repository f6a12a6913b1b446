/*
 * A per-session remote service for managing domains and hosts: it reports its interface version,
 * deletes one offline host, purges every host not marked Online, and renames a domain. The domains
 * and hosts managers come from the shared SymbolInfoConditionSet.Instance.ToggleRegistry on every
 * access. Each operation logs through one shared trace source before changing anything. The nested
 * Descriptor exports the service to MEF so it can be hosted.
 */
using System.Diagnostics;
using System.ServiceModel;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// PerSession gives each client session its own service instance, but all instances share the
    /// static trace source and the registry state.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        public const int DomainsManagementServiceVersion = 1;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);
        /// <summary>
        /// Resolved through the registry singleton on each use rather than cached, so the current
        /// manager is always used.
        /// </summary>
        private static DomainsManager Domains { get { return SymbolInfoConditionSet.Instance.ToggleRegistry.Domains; } }
        private static HostsManager Hosts { get { return SymbolInfoConditionSet.Instance.ToggleRegistry.Hosts; } }
        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return DomainsManagementServiceVersion;
        }
        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            // The host ID is wrapped in an Address. A missing domain or one still Online makes the
            // call return false without touching anything.
            var domain = Domains.GetDomain(new Address(hostId));
            if (domain == null || domain.NetStatus == NetworkStatus.Online)
                return false;
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Deleting offline host \"{0}\".",
                                domain.Name);
            // True only when Deregister returns at least one domain.
            return Domains.Deregister(domain.Address).Any();
        }
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            // Any status other than Online counts as offline, so hosts in any non-Online state are
            // purged too.
            var offlineHosts = (from host in Hosts.AllHosts where host.NetStatus != NetworkStatus.Online select host).ToArray();
            // With no candidates, returns an empty array and skips both the log entry and the
            // Deregister call.
            if (offlineHosts.Length == 0)
                return new Address[] { };
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Deleting offline hosts {0}.",
                                (from host in offlineHosts select host.Name).AsString(false, true, " "));
            var addresses = (from host in offlineHosts select host.Address).ToArray();
            // The result holds the addresses of the domains Deregister returns, not the requested
            // list, so it can be shorter than offlineHosts.
            return (from domain in Domains.Deregister(addresses) select domain.Address).ToArray();
        }
        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            var domain = Domains.GetDomain(address);
            if (domain == null)
                return false;
            // The looked-up name is used only in the log message.
            var domainName = Domains.Lookup(domain.Address);
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Setting domain {0} name to \"{1}\".",
                                domainName,
                                name);
            domain.Name = name;
            // Reads Name back after assignment and compares it with the requested value to produce
            // the result.
            return domain.Name == name;
        }
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
        {
        }
    }
}
