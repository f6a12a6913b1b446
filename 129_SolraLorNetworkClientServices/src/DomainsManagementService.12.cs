/*
 * A per-session WCF service that lets a client read its version number, delete one offline host,
 * purge every offline host at once and rename a domain. Each call reaches the domain and host
 * registries through static properties that resolve through IconScopeRegistryTree.Instance on
 * every access, so nothing is cached between calls. The delete and rename paths write a
 * user-action trace before changing the registry. The nested ServiceRegistration class is exported
 * through MEF as a ControlStreamRegistryTree.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService
        :
            KeepAliveService,
            IDomainsManagementService
    {
        #region Fields

        public const int DomainsManagementServiceVersionNumber = 1;

        #endregion

        #region Constructors

        public DomainsManagementService()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Re-read on every access rather than stored, so each method works against whatever
        /// registry the singleton holds at that moment.
        /// </summary>
        private static DomainsManager DomainRegistry
        {
            get { return IconScopeRegistryTree.Instance.GenerateBookmarkAndTestStream.Domains; }
        }

        private static HostsManager HostRegistry
        {
            get { return IconScopeRegistryTree.Instance.GenerateBookmarkAndTestStream.Hosts; }
        }

        #endregion

        #region Methods

        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return DomainsManagementServiceVersionNumber;
        }

        /// <summary>
        /// Any status other than Up counts as offline; an unknown address or an Up host both give
        /// false without tracing. The result is true only when Deregister hands back at least one
        /// item.
        /// </summary>
        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
        {
            var host = DomainRegistry.GetDomain(new Address(hostId));
            if (host == null ||
                host.NetStatus == NetworkStatus.Up)
            {
                return false;
            }

            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", host.Name);
            return DomainRegistry.Deregister(new[] { host.Address }).Any();
        }

        /// <summary>
        /// Candidates come from HostRegistry but are removed through DomainRegistry. The returned
        /// addresses are taken from what Deregister reports, so they can be fewer than the offline
        /// hosts found.
        /// </summary>
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            var offlineHosts = HostRegistry.AllHosts.Where(host => host.NetStatus != NetworkStatus.Up).ToArray();
            // Returning early keeps an empty purge out of the user-action trace.
            if (offlineHosts.Length == 0)
            {
                return new Address[0];
            }

            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(
                TraceEventType.Information, 0, "Deleting offline hosts {0}.",
                new object[] {
                    ProcessEventArgsStubLoader.DetachBookmark(
                        offlineHosts.Select(host => host.Name),
                        false, true, " ")
                });

            var offlineHostIds = offlineHosts.Select(host => host.Address).ToArray();
            var deregisteredHosts = DomainRegistry.Deregister(offlineHostIds);
            return deregisteredHosts.Select(domain => domain.Address).ToArray();
        }

        bool IDomainsManagementService.SetDomainName(Address address, string name)
        {
            var domain = DomainRegistry.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // The lookup runs before the rename, so the trace shows the value Lookup gives for
            // this address before the new name is applied.
            var alias = DomainRegistry.Lookup(domain.Address);

            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(
                TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".",
                new object[]
                    {
                        alias,
                        name
                    });

            domain.Name = name;
            // Reading the name back means a setter that rejects or alters the value makes the call
            // return false.
            return domain.Name == name;
        }

        #endregion

        #region Nested Types

        [Export(typeof(ControlStreamRegistryTree))]
        private class ServiceRegistration
            :
                StreamCollectionRegistryTree<DomainsManagementService, IDomainsManagementService>
        {
        }

        #endregion
    }
}
