/*
 * Creates and removes logical devices for remote clients through the logical device registry and
 * domain manager held by WindowResolverConditionInfo.Instance. Creation registers the device and
 * hands back the address of the slot it receives. Removal checks that the address maps to a named
 * domain before asking the registry to deregister it. Both write Information traces, and failures
 * add an Error or Warning trace.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Logicals;
    using PRIRORA.SolraLor.Remote.Logicals;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;
    using ServiceBehaviorAttribute = System.ServiceModel.ServiceBehaviorAttribute;
    using InstanceContextMode = System.ServiceModel.InstanceContextMode;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService :
        KeepAliveService, ILogicalsFactoryService
    {
        public const int Version = 1;

        [Export(typeof (IDescribesService))]
        private class Descriptor :
            ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return Version;
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(typeof (LogicalsFactoryService).Name, SourceLevels.Information);

        /// <summary>
        /// Reached through the singleton on each access, like Domains, but declared as an instance
        /// property.
        /// </summary>
        private LogicalDevicesRegistry LogicalDevices
        {
            get { return WindowResolverConditionInfo.Instance.ResolveDeploymentAndDisconnectNetwork.LogicalDevicesRegistry; }
        }

        private static DomainsManager Domains
        {
            get { return WindowResolverConditionInfo.Instance.ResolveDeploymentAndDisconnectNetwork.Domains; }
        }

        /// <summary>
        /// Returns the new slot's address, or Address.FullyMasked when registration yields no slot,
        /// so callers must compare against that value rather than expect an exception.
        /// </summary>
        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", device);
            
            Slot slot = LogicalDevices.RegisterLogicalDevice(device);
            
            if (slot == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to register {0}.",
                    device);
                return Address.FullyMasked;
            }
            
            // Lookup turns the slot address into its domain name for the trace.
            trace.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.",
                Domains.Lookup(slot.Address), device);
            
            return slot.Address;
        }

        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            var domain = Domains.GetDomain(address);
            
            if (domain == null)
                return false;
            
            var domainName = Domains.Lookup(domain.Address);
            
            // A domain that resolves to DomainName.Blank is refused before anything is deleted.
            if (domainName == DomainName.Blank)
                return false;
            
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleting {0} as a logical device.", domainName);
            
            // Deregistration uses the address the caller passed, not domain.Address; a false
            // result is logged as a Warning and returned.
            if (LogicalDevices.DeregisterLogicalDevice(address))
                return true;
            
            trace.TraceEvent(TraceEventType.Warning, 0,
                "Failed to delete {0} as a logical device.", domainName);
            
            return false;
        }
    }
}
