/*
 * A per-session remote service that creates, re-aliases and destroys logical devices. It delegates
 * to the LogicalDevicesRegistry and uses the DomainsManager to resolve addresses and names for
 * checks and log messages. Both are reached through the shared
 * SymbolInfoConditionSet.Instance.ToggleRegistry on each access. Failures are returned as false or
 * as Address.FullyMasked rather than thrown, and each outcome is traced. The nested Descriptor
 * exports the service to MEF for hosting.
 */
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
    {
        public const int LogicalsFactoryServiceVersion = 1;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);
        /// <summary>
        /// Unlike the static Domains accessor, this is an instance property, but it still resolves
        /// through the shared registry each time.
        /// </summary>
        private LogicalDevicesRegistry LogicalDevices { get { return SymbolInfoConditionSet.Instance.ToggleRegistry.LogicalDevicesRegistry; } }
        private static DomainsManager Domains { get { return SymbolInfoConditionSet.Instance.ToggleRegistry.Domains; } }
        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return LogicalsFactoryServiceVersion;
        }
        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Creating {0}.",
                                device);
            var slot = LogicalDevices.RegisterLogicalDevice(device);
            // A null slot means registration failed; the caller gets Address.FullyMasked as the
            // failure value instead of a usable address.
            if (slot == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to register {0}.",
                                    device);
                return Address.FullyMasked;
            }
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Registered {0} for {1}.",
                                Domains.Lookup(slot.Address),
                                device);
            return slot.Address;
        }
        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address componentAddress, Address aliasAddress)
        {
            var alias = Domains.GetDomain(aliasAddress);
            // Only the component is checked: an unknown address, or a domain that is not a
            // Component, gives false before the registry is asked.
            var component = Domains.GetDomain(componentAddress) as Component;
            if (component == null)
                return false;
            return LogicalDevices.ReconfigureLogicalComponentAlias(component, alias);
        }
        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            var domain = Domains.GetDomain(address);
            if (domain == null)
                return false;
            var domainName = Domains.Lookup(domain.Address);
            // A domain that resolves but has a blank name is refused before any deregistration is
            // attempted.
            if (domainName == DomainName.Blank)
                return false;
            trace.TraceEvent(TraceEventType.Information, 0,
                                "Deleting {0} as a logical device.",
                                domainName);
            // Deregistration uses the caller's address, not domain.Address. A false result is
            // logged as a warning and then passed on.
            if (LogicalDevices.DeregisterLogicalDevice(address))
                return true;
            trace.TraceEvent(TraceEventType.Warning, 0,
                                "Failed to delete {0} as a logical device.",
                                domainName);
            return false;
        }
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }
    }
}
