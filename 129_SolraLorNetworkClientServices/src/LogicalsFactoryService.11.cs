/*
 * Remote per-session service that registers and deregisters logical devices through the NetManager
 * reached via LocalNode.Instance. Each call logs the request to the severity traces and returns
 * success as a bool. The registry and domain properties go through the static instance on every
 * call, so LocalNode must already be composed. The nested exported descriptor lets Node build and
 * open this service at startup.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    ///     Provides the ability to manipulate Logical Devices.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService : PRIRORA.NetworkUtils.KeepAliveService, ILogicalsFactoryService
    {
        public const int FactoryServiceVersion = 1;

        #region ILogicalsFactoryService Members

        // ReSharper disable once MemberHidesStaticFromOuterClass
        private LogicalDevicesRegistry LogicalDevicesRegistry
        {
            get
            {
                // Resolved on each access rather than cached, so it reads whatever NetManager
                // LocalNode currently holds.
                return LocalNode.Instance.NetManager.LogicalDevicesRegistry;
            }
        }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        private static PRIRORA.SolraLor.Domains.DomainsManager DomainsManager
        {
            get { return LocalNode.Instance.NetManager.Domains; }
        }

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return FactoryServiceVersion;
        }

        bool ILogicalsFactoryService.CreateLogical(LogicalDevice logicalDevice)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                "Creating {0}.", logicalDevice);

            // RegisterLogicalDevice returns the domain it placed the device in, or null on
            // failure. The domain's address is then turned into a name only for the success log
            // line.
            var registeredDomain = LogicalDevicesRegistry.RegisterLogicalDevice(logicalDevice);
            if (registeredDomain == null)
            {
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to register {0}.", logicalDevice);
                return false;
            }

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                "Registered {0} for {1}.", DomainsManager.Lookup(registeredDomain.Address), logicalDevice);

            return true;
        }

        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            // An address with no domain ends the call with false before anything is logged or
            // deregistered.
            var domain = DomainsManager.GetDomain(address);
            if (domain == null)
                return false;

            var name = DomainsManager.Lookup(domain.Address);
            // This is a reference comparison. A domain whose lookup yields the shared Blank name
            // gets false, and deregistration is not attempted.
            if (ReferenceEquals(name, DomainName.Blank))
                return false;

            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                "Deleting {0} as a logical device.", name);

            var result = LogicalDevicesRegistry.DeregisterLogicalDevice(address);
            if (result)
                return true;

            // A false from DeregisterLogicalDevice is traced as a warning, whereas a failed
            // registration is traced as an error.
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                "Failed to delete {0} as a logical device.", name);
            return false;
        }

        /* Describes this service. */
        [Export(typeof(IDescribesService))]
        private class LogicalsFactoryServiceDescriptor :
            PRIRORA.RemotingFramework.ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }

        #endregion
    }
}
