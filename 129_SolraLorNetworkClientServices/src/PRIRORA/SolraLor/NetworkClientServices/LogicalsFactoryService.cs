/*
 * Exposes a per-session remote service that creates and destroys logical devices and replaces the
 * alias of a logical component. It uses the logical devices registry and the domains manager of
 * the plugin's network manager. Creating a device hands it to the registry and returns the address
 * of the slot it was given. Destroying one first clears any Domain-system label association for
 * the address, then checks that a domain with a non-blank name exists before asking the registry
 * to deregister it. Failures reach the caller as false or as a masked address, and most of them
 * are traced.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.Severity;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;

using PRIRORA.NetworkUtils.Platform;

using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Provides remote access to create and delete logical devices on the drive service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
    {
        #region Constants

        public const int Version = 1;

        #endregion

        #region Constructors

        public LogicalsFactoryService() : base() { }

        #endregion

        #region Private Properties

        /// <summary>
        /// Tracesource for this service.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            nameof(LogicalsFactoryService),
            SourceLevels.Information);

        private LogicalDevicesRegistry LogicalDevices => NetworkClientServicesPlugin.Instance.NetManager
            .LogicalDevicesRegistry;

        private static DomainsManager Domains => NetworkClientServicesPlugin.Instance.NetManager.Domains;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
            => Version;

        /// <inheritdoc />
        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Creating {0}.",
                device);

            // A null slot means the registry refused the device. The caller then receives
            // Address.FullyMasked instead of a real address, so clients must test for that value.
            var slot = LogicalDevices.RegisterLogicalDevice(device);
            if (slot == null)
            {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to register {0}.",
                    device);

                return Address.FullyMasked;
            }

            // The domain lookup for the new slot's address is used only to name the device in the
            // trace.
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Registered {0} for {1}.",
                Domains.Lookup(slot.Address),
                device);

            return slot.Address;
        }

        /// <inheritdoc />
        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address componentAddress, Address aliasAddress)
        {
            // The alias domain may be null and is passed on as is. Only the component address must
            // resolve to a Component; otherwise the method returns false without calling the
            // registry.
            var alias = Domains.GetDomain(aliasAddress);
            return Domains.GetDomain(componentAddress) is Component component && LogicalDevices.ReconfigureLogicalComponentAlias(component, alias);
        }

        /// <inheritdoc />
        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            // Label removal runs before any existence check, so it happens even when the method
            // later returns false. A failed removal is traced only at Information level and does
            // not stop the deletion.
            if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Domain, address))
            {
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"Successfully de-registered label association for deleted logical {address}.");
            }
            else
            {
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"Unable to de-register a label association for deleted logical {address}.");
            }

            var domain = Domains.GetDomain(address);
            if (domain == null)
            {
                // An address with no domain returns false without a trace.
                return false;
            }

            var domainName = Domains.Lookup(domain.Address);
            // A domain whose looked-up name is blank is refused and left registered.
            if (domainName == DomainName.Blank)
            {
                return false;
            }

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Deleting {0} as a logical device.",
                domainName);

            // Only a successful registry deregistration returns true; any other outcome is traced
            // as a Warning.
            if (LogicalDevices.DeregisterLogicalDevice(address))
            {
                return true;
            }

            Tracer.TraceEvent(
                TraceEventType.Warning,
                0,
                "Failed to delete {0} as a logical device.",
                domainName);

            return false;
        }
        #endregion

        #region Inner Class

        /// <summary>
        /// Provides a set of information about the <see cref="LogicalsFactoryService" />.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }
        #endregion
    }
}
