/*
 * Removes offline hosts and renames domains for remote clients, working on the domain and host
 * managers reached through WindowResolverConditionInfo.Instance. Each operation first looks up its
 * target. It returns false or an empty array when the target is missing or online, otherwise it
 * writes an Information trace and calls the manager.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Hosts;
    using PRIRORA.SolraLor.Remote.Domains;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using ServiceBehaviorAttribute = System.ServiceModel.ServiceBehaviorAttribute;
    using InstanceContextMode = System.ServiceModel.InstanceContextMode;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService :
        KeepAliveService, IDomainsManagementService
    {
        public const int Version = 1;

        [Export(typeof (IDescribesService))]
        private class Descriptor :
            ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
        {
        }

        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return Version;
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(typeof (DomainsManagementService).Name, SourceLevels.Information);

        /// <summary>
        /// Resolved through the singleton on every access instead of cached in a field, so each
        /// call sees the manager current at that moment.
        /// </summary>
        private static DomainsManager Domains
        {
            get { return WindowResolverConditionInfo.Instance.ResolveDeploymentAndDisconnectNetwork.Domains; }
        }

        private static HostsManager Hosts
        {
            get { return WindowResolverConditionInfo.Instance.ResolveDeploymentAndDisconnectNetwork.Hosts; }
        }

        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            var domain = Domains.GetDomain(new Address(hostId));
            
            // Only an offline host is deleted; an unknown ID or an online host yields false.
            if (domain == null || domain.NetStatus == NetworkStatus.Online)
                return false;
            
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleting offline host \"{0}\".", domain.Name);
            
            // Deregister returns the removed entries, and Any() turns that into true when at least
            // one was removed.
            return Domains.Deregister(domain.Address).Any();
        }

        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            var hosts = (from h in Hosts.AllHosts where h.NetStatus != NetworkStatus.Online select h).ToArray();
            
            // With no offline hosts, return early so nothing is logged and Deregister is never
            // called.
            if (hosts.Length == 0)
                return new Address[0];
            
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleting offline hosts {0}.", (from h in hosts select h.Name).AsString(false, true, " "));
            
            var addresses = (from h in hosts select h.Address).ToArray();
            // The result lists only the addresses Deregister reports as removed, which can be
            // fewer than were requested.
            return (from v in Domains.Deregister(addresses) select v.Address).ToArray();
        }

        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            var domain = Domains.GetDomain(address);
            
            if (domain == null)
                return false;
            
            // The lookup runs before the rename, so the trace shows what Lookup gave for the
            // address at that point.
            var domainName = Domains.Lookup(domain.Address);
            
            trace.TraceEvent(TraceEventType.Information, 0,
                "Setting domain {0} name to \"{1}\".", domainName, name);
            
            domain.Name = name;
            
            // Success is judged by reading Name back after the assignment, not assumed.
            return domain.Name == name;
        }
    }
}
