/*
 * Creates, re-aliases and destroys logical devices for remote clients. It works through the
 * logical devices registry and the domains manager, both taken from
 * ToolbarSiteDirectoryManager.Instance.AttachConfig. Creation returns the registered address, or
 * Address.FullyMasked when registration fails. Destruction first drops any Host label association
 * for the address and then deregisters the logical device, but only after confirming that the
 * domain exists and has a non-blank name. Failures are returned as false or the masked address
 * rather than thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
    {
        public const int Version = 1;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

        private LogicalDevicesRegistry Logicals
        {
            get => ToolbarSiteDirectoryManager.Instance.AttachConfig.LogicalDevicesRegistry;
        }

        private static DomainsManager Domains
        {
            get => ToolbarSiteDirectoryManager.Instance.AttachConfig.Domains;
        }

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return Version;
        }

        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            Log.TraceEvent(
                TraceEventType.Information, 0, "Creating {0}.", device);

            var registeredLogical = Logicals.RegisterLogicalDevice(device);
            if (registeredLogical == null)
            {
                Log.TraceEvent
                    (TraceEventType.Error, 0, "Failed to register {0}.", device);
                // Address.FullyMasked is the failure value here, so callers must compare against
                // it instead of expecting null.
                return Address.FullyMasked;
            }

            // Logs the looked-up domain name for the new address next to the device description.
            Log.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.",
                Domains.Lookup(registeredLogical.Address), device);
            return registeredLogical.Address;
        }

        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address componentAddress, Address logicalAddress)
        {
            // This lookup result is passed on as it is; only the component lookup below is tested.
            var logicalDevice = Domains.GetDomain(logicalAddress);
            Component domain;
            // If componentAddress does not resolve to a Component, the && short-circuits and no
            // reconfiguration is attempted.
            return (domain = Domains.GetDomain(componentAddress) as Component) != null &&
                   Logicals.ReconfigureLogicalComponentAlias(domain, logicalDevice);
        }

        bool ILogicalsFactoryService.DestroyLogical(Address logicalAddress)
        {
            // Label removal runs first, whether or not the logical exists. Its outcome is only
            // logged and never changes the return value.
            if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Host, logicalAddress))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    $"Successfully de-registered label association for deleted logical {logicalAddress}.");
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    $"Unable to de-register a label association for deleted logical {logicalAddress}.");
            }

            var domain = Domains.GetDomain(logicalAddress);
            if (domain == null)
            {
                return false;
            }

            var domainName = Domains.Lookup(domain.Address);
            // A domain whose name looks up as DomainName.Blank is not deleted. For example,
            // address A with a blank name returns false after its label removal was already tried.
            if (domainName == DomainName.Blank)
            {
                return false;
            }

            Log.TraceEvent(TraceEventType.Information, 0,
                "Deleting {0} as a logical device.", domainName);

            // Example: address A resolves to a domain named L, DeregisterLogicalDevice returns
            // true, and the call returns true with no warning.
            if (Logicals.DeregisterLogicalDevice(logicalAddress))
            {
                return true;
            }

            Log.TraceEvent(TraceEventType.Warning,
                0, "Failed to delete {0} as a logical device.", domainName);
            return false;
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor
            : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }
    }
}
