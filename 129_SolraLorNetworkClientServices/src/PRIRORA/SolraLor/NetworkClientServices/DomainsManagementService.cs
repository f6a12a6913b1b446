/*
 * Exposes a per-session remote service that removes hosts that are not online and renames domains.
 * It works through the domains and hosts managers of the plugin's shared network manager. Deleting
 * one host and purging every non-online host both end in the domains manager's Deregister, and the
 * domains it returns decide what the caller is told was removed. Each state-changing call is
 * traced at Information level before it acts.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using PRIRORA.Severity;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Domains;

using PRIRORA.NetworkUtils.Platform;

using PRIRORA.RemotingFramework;

using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Provides remote access to manage hosts and typeless domains on the drive service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        #region Constants

        public const int Version = 1;

        #endregion

        #region Constructors

        public DomainsManagementService() : base() { }

        #endregion

        #region Private Properties

        /// <summary>
        /// Tracesource for this service.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            nameof(DomainsManagementService),
            SourceLevels.Information);

        /// <summary>
        /// Both managers are read through the plugin singleton on every access rather than held in
        /// a field, so each call uses whatever network manager the plugin currently holds.
        /// </summary>
        private static DomainsManager Domains => NetworkClientServicesPlugin.Instance.NetManager.Domains;

        private static HostsManager Hosts => NetworkClientServicesPlugin.Instance.NetManager.Hosts;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        int IDomainsManagementService.DomainsManagementServiceVersion()
            => Version;

        /// <inheritdoc />
        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            // The host id is wrapped as an Address so the host can be found through the domains
            // manager. If no domain is found, or the domain's status is Online, the method returns
            // false without any trace.
            var domain = Domains.GetDomain(new Address(hostId));
            if (domain == null || domain.NetStatus == NetworkStatus.Online)
            {
                return false;
            }

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Deleting offline host \"{0}\".",
                domain.Name);

            // The result is true when Deregister returned at least one domain; an empty result
            // means nothing was removed.
            return Domains.Deregister(domain.Address).Any();
        }

        /// <inheritdoc />
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            Host[] offlineHosts;
            // Any status other than Online counts as offline here. The early return skips both the
            // trace and the Deregister call when nothing qualifies, and answers with an empty
            // array.
            if ((offlineHosts = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online)
                    .ToArray())
                .Length == 0)
            {
                return new Address[0];
            }

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Deleting offline hosts {0}.",
                offlineHosts.Select(host => host.Name).AsString(false, true, " "));

            // The result lists only the addresses of the domains Deregister reports, which may be
            // fewer than the hosts requested.
            return Domains.Deregister(offlineHosts.Select(host => host.Address).ToArray()).Select(domain => domain.Address).ToArray();
        }

        /// <inheritdoc />
        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            var domain = Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // The name is looked up before the new name is assigned.
            var domainName = Domains.Lookup(domain.Address);

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Setting domain {0} name to \"{1}\".",
                domainName,
                name);

            domain.Name = name;

            // The name is read back after assignment, so false is returned if the Name setter did
            // not keep the value exactly as given.
            return domain.Name == name;
        }

        #endregion

        #region Inner Class

        /// <summary>
        /// Provides a set of information about the <see cref="DomainsManagementService" />.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
        {
        }
        #endregion
    }
}
