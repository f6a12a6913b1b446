/*
 * Creates and destroys logical devices for remote clients as a per-session service, working on the
 * logical devices registry and the domains manager reached through the
 * SelectionTableMemoryResolver singleton. Creation registers the device and reports the address of
 * the resulting entry. When registration fails, it returns Address.FullyMasked as its failure
 * value. Destruction first confirms that the address belongs to a known domain whose looked-up
 * name is not the blank instance, and only then asks the registry to deregister it. Each step and
 * failure is traced.
 */
#region Using Directives

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.RemotingFramework;

#endregion

namespace PRIRORA.SolraLor.NetworkClientServices {
    /// <summary>
    /// One instance per client session; registry state is shared across sessions through the
    /// singleton.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class NodeInfoMemoryResolver
        : KeepAliveService, ILogicalsFactoryService {
        #region Export

        /// <summary>
        ///   Exports the service description
        ///   <see cref="IDescribesService">
        ///   instance.
        /// </summary>
        /// 
        [Export (typeof (IDescribesService))]
        private class LogicalsFactoryServiceDescriptor:
            ServiceDescriptor <NodeInfoMemoryResolver,
                               ILogicalsFactoryService> {}
        #endregion
        #region Fields

        public const            Int32           timerID = 1;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource ("LogicalsFactoryService", SourceLevels.Information);

        #endregion
        #region Properties

        /// <summary>
        /// Fetched through the singleton on each access, like DomainManager below, so no reference
        /// to an earlier directory is kept.
        /// </summary>
        private LogicalDevicesRegistry LogicalDeviceRegistry {
            get {
                return
                    SelectionTableMemoryResolver.Instance.AttachControlAndJoinDirectory.
                        LogicalDevicesRegistry;
            }
        }

        private static DomainsManager DomainManager {
            get {
                return
                    SelectionTableMemoryResolver.Instance.AttachControlAndJoinDirectory.
                        Domains;
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        ///   Initializes a new LogicalsFactoryService instance. 
        /// </summary>
        /// 
        public NodeInfoMemoryResolver () {
        }
        #endregion
        #region Methods

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion () {
            return 1;
        }

        /// <summary>
        /// Logs the request, then registers the device. A null registration result is traced as an
        /// error and reported as Address.FullyMasked, which callers must check instead of expecting
        /// an exception. Success logs the domain name found for the new address.
        /// </summary>
        Address ILogicalsFactoryService.CreateLogical (LogicalDevice
                                                      logicalDevice) {
            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Creating {0}.", logicalDevice);

            var s = LogicalDeviceRegistry.RegisterLogicalDevice (logicalDevice);

            if (s == null) {
                traceSource.TraceEvent (TraceEventType.Error, 0,
                                        "Failed to register {0}.",
                                        logicalDevice);
                return
                    Address.FullyMasked;
            }

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Registered {0} for {1}.",
                                    DomainManager.Lookup (s.Address),
                                    logicalDevice);

            return
                s.Address;
        }

        /// <summary>
        /// Returns false without touching the registry when the address has no domain or its name
        /// lookup gives the blank name. The final result is whatever DeregisterLogicalDevice
        /// reports, and a warning is traced when that is false.
        /// </summary>
        bool ILogicalsFactoryService.DestroyLogical (Address domainID) {
            var d = DomainManager.GetDomain (domainID);

            if (d == null) {
                return
                    false;
            }

            var s = DomainManager.Lookup (d.Address);

            // Compared by reference, so only the DomainName.Blank instance itself stops the call
            // here.
            if (ReferenceEquals (s, DomainName.Blank)) {
                return
                    false;
            }

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Deleting {0} as a logical device.",
                                    s);

            // Deregistration is keyed by the caller's domainID, which has already been confirmed
            // to resolve to a named domain.
            if (LogicalDeviceRegistry.DeregisterLogicalDevice (domainID)) {
                return
                    true;
            }

            traceSource.TraceEvent (TraceEventType.Warning, 0,
                                    "Failed to delete {0} as a logical device.",
                                    s);
            return
                false;
        }
        #endregion
    }
}
