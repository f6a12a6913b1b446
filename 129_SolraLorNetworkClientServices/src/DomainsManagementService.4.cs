/*
 * Exposes a per-session network service for managing domains: deleting one non-online domain,
 * purging every non-online host, and renaming a domain. Each of the three operations sets a thread
 * debug name, works on the shared domains and hosts managers reached through
 * DemandMapper.Instance.DeployView, and clears the name in a finally block. Exceptions are caught
 * and logged, so callers receive false or an empty array rather than a fault. A nested descriptor
 * exported through MEF makes the service discoverable.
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

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// WCF creates one service instance for each client session, not one per call or one shared
    /// instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        public const int ServiceVersion = 1;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

        /// <summary>
        /// The manager is read from DemandMapper.Instance on every access rather than being cached
        /// in a field.
        /// </summary>
        private static DomainsManager Domains => DemandMapper.Instance.DeployView.Domains;

        private static HostsManager Hosts => DemandMapper.Instance.DeployView.Hosts;

        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Deletes the specified domain, but only if it is not online.
        /// </summary>
        /// <param name="id">The domain to be deleted.</param>
        /// <returns><c>true</c> if the deletion was successful and <c>false</c> otherwise.</returns>
        bool IDomainsManagementService.DeleteOfflineHost(HostID id)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.DeleteOfflineHost");

                // The host ID is wrapped in an Address so that it can be looked up as a domain.
                Domain offlineDomain = Domains.GetDomain(new Address(id));

                // An unknown ID and an online domain are both refused; any other network status is
                // allowed to be deleted.
                if (offlineDomain == null || offlineDomain.NetStatus == NetworkStatus.Online)
                    return false;

                Log.TraceInformation("Deleting offline host \"{0}\".", offlineDomain.Name);

                // The result is true only when Deregister reports at least one removed domain.
                return Domains.Deregister(offlineDomain.Address).Any();
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"DeleteOfflineHost: Encountered exception {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Deletes any host that is not online.
        /// </summary>
        /// <returns>The addresses of the removed hosts.</returns>
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.PurgeOfflineHosts");

                // The filter keeps every status other than Online. Calling ToArray lets the count
                // check, the log line and the deregistration share one snapshot.
                Host[] allOfflineHosts = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online).ToArray();

                // An empty snapshot skips both the log line and the Deregister call.
                if (allOfflineHosts.Length == 0)
                    return Array.Empty<Address>();

                Log.TraceInformation("Deleting offline hosts {0}.", allOfflineHosts.Select(host => host.Name).AsString(false));

                // The returned addresses are the ones Deregister reports removed, so there can be
                // fewer of them than were requested.
                return Domains.Deregister(allOfflineHosts.Select(host => host.Address).ToArray()).Select(domain => domain.Address).ToArray();
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"PurgeOfflineHosts: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Array.Empty<Address>();
        }

        /// <summary>
        /// Sets the name of the domain.
        /// </summary>
        /// <param name="id">The domain on which to set the name.</param>
        /// <param name="name">The domain name to be set.</param>
        /// <returns><c>true</c> on success and <c>false</c> otherwise.</returns>
        bool IDomainsManagementService.SetDomainName(Address id, string name)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.SetDomainName");

                Domain domain = Domains.GetDomain(id);
                if (domain == null)
                    return false;

                // The looked-up name is used only in the log message.
                DomainName domainName = Domains.Lookup(domain.Address);

                Log.TraceInformation("Setting domain {0} name to \"{1}\".", domainName, name);

                domain.Name = name;

                // The property is read back, so the method returns false if the setter did not
                // keep exactly the given string.
                return domain.Name == name;
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"SetDomainName: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// The MEF export lets composition find this descriptor as an IDescribesService.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class DomainsManagementServiceDescriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService> { }
    }
}
