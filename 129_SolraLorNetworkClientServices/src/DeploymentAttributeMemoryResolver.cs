/*
 * Exposes host and domain administration to remote clients as a per-session service: deleting one
 * offline host, purging every host not reported online, and renaming a domain. Each call reads the
 * domains and hosts managers fresh from the shared SelectionTableMemoryResolver singleton, so
 * sessions hold no state of their own and all work on the same registry. Removal goes through
 * DomainsManager.Deregister, whose returned entries decide what the caller is told was removed.
 * Changes are logged to a shared trace source before they are made.
 */
#region Using Directives

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using PRIRORA.SolraLor.Remote.Domains;

using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.SolraLor.NetworkClientServices {
    /// <summary>
    /// One service instance is created per client session, while the managers it works on are
    /// shared by all sessions.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DeploymentAttributeMemoryResolver
        : KeepAliveService, IDomainsManagementService {
        #region Export

        /// <summary>
        ///   Exports the service description instance.
        ///   <see cref="IDescribesService" />
        /// </summary>
        /// 
        [Export (typeof (IDescribesService))]
        private class DomainsManagementServiceDescriptor
            : ServiceDescriptor
              <DeploymentAttributeMemoryResolver,
              IDomainsManagementService> {}

        #endregion
        #region Fields

        public  const Int32 containerMap = 1;

        /// <summary>
        /// Static, so every session writes to the same trace source; events below Information level
        /// are not emitted.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource ("DomainsManagementService", SourceLevels.Information);

        #endregion
        #region Properties

        /// <summary>
        /// Resolved through the singleton on every access rather than cached, so each call sees
        /// whatever directory the singleton currently holds.
        /// </summary>
        private static DomainsManager DomainManager {
            get {
                return
                    SelectionTableMemoryResolver.Instance.AttachControlAndJoinDirectory.
                        Domains;
            }
        }
        
        private static Hosts.HostsManager HostManager
            {
                get
                {
                    return
                        SelectionTableMemoryResolver.Instance.AttachControlAndJoinDirectory.
                            Hosts;
                }
            }
        #endregion
        #region Constructor

        /// <summary>
        ///   Initializes a new DomainsManagementService instance.
        /// </summary>
        /// 
        public DeploymentAttributeMemoryResolver () {
        }
        #endregion
        #region Methods

        int IDomainsManagementService.DomainsManagementServiceVersion () {
            return 1;
        }

        /// <summary>
        /// The host ID is wrapped in an Address to find its domain; an unknown or online domain
        /// yields false with nothing logged or removed. Otherwise the result is true only if
        /// Deregister reports at least one removed entry.
        /// </summary>
        bool IDomainsManagementService.DeleteOfflineHost (HostID hostID) {
            var d = DomainManager.GetDomain (new Address (hostID));

            if ((d == null) || (d.NetStatus == NetworkStatus.Online)) {
                return
                    false;
            }

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Deleting offline host \"{0}\".",
                                    d.Name);
            return
                DomainManager.Deregister (new [] { d.Address }).Any ();
        }

        Address [] IDomainsManagementService.PurgeOfflineHosts () {
            // Any status other than Online counts as offline here, so hosts in any other state are
            // purged too.
            var s1 = (HostManager.AllHosts.Where (
                                                        d =>
                                                        d.
                                                            NetStatus !=
                                                        NetworkStatus.Online));

            // Materialized once so the filter runs a single time and the same set is both logged
            // and deregistered.
            var s2 = s1.ToArray (); //список тех, которых надо удалить

            // With nothing to purge, an empty array is returned without logging or calling
            // Deregister.
            if (s2.Length == 0) {
                return
                    new Address [0];
            }

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Deleting offline hosts {0}.",
                                    s2.Select (d => d.Name).AsString (
                                                                     false,
                                                                     true,
                                                                     " "));

            var s3 = s2.Select (d => d.Address).ToArray ();

            // The result lists only what Deregister actually removed, so it can be shorter than
            // the request: with three offline hosts of which two are deregistered, the caller gets
            // two addresses.
            var s4 = DomainManager.Deregister (s3);

            return
                s4.Select (d => d.Address).ToArray ();
        }

        bool IDomainsManagementService.SetDomainName (
            Address domainID,
            String name
            )
        {
            var d = DomainManager.GetDomain (domainID); //ищем домен,

            if (d == null)
            {
                return
                    false;
            }

            // The looked-up name is used only to make the log entry readable.
            var s = DomainManager.Lookup (d.Address);

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Setting domain {0} name to \"{1}\".",
                                    s, name);
            d.Name = name; //переименовываем

            // The result is the value read back after assignment, so it is false if the Name
            // property does not keep the given string.
            return
                d.Name == name;
        }
        #endregion
    }
}
