/*
 * Creates, re-aliases and destroys logical devices for remote clients. Requests go to the
 * LogicalDevicesRegistry and DomainsManager held by the network manager, reached through
 * ClientServicesBootstrap.Instance on each call. Creation hands back the new slot's address.
 * Destruction first drops any label association under CivilianCommandTree and then removes the
 * device from the registry.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;


namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
    {
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService> { }
        #region Constants
        /// <summary>
        /// Kept equal to the literal returned by LogicalsFactoryServiceVersion; the two are not
        /// linked.
        /// </summary>
        public const int Version = 1;
        #endregion

        #region Private Members
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);
        /// <summary>
        /// An instance property, but it still resolves the shared registry through the static
        /// bootstrap on every read.
        /// </summary>
        private LogicalDevicesRegistry LogicalDevices
        {
            get
            {
                return ClientServicesBootstrap.Instance.NetworkManager.LogicalDevicesRegistry;
            }
        }
        private static DomainsManager Domains
        {
            get
            {
                return ClientServicesBootstrap.Instance.NetworkManager.Domains;
            }
        }
        #endregion

        #region ILogicalsFactoryService Members.
        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return 1;
        }
        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", device);
            Slot slot = LogicalDevices.RegisterLogicalDevice(device);
            // A null slot means the registry did not register the device; Address.FullyMasked is
            // returned in place of a real address, so callers must test for it.
            if (slot == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to register {0}.", device);
                return Address.FullyMasked;
            }
            // Lookup supplies the domain name only for this log line.
            Log.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.", Domains.Lookup(slot.Address), device);
            return slot.Address;
        }
        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address componentAddress, Address aliasAddress)
        {
            // The alias is not checked; if no domain has this address, null is passed on to
            // ReconfigureLogicalComponentAlias.
            Domain alias = Domains.GetDomain(aliasAddress);
            var component = Domains.GetDomain(componentAddress) as Component;
            // The as cast gives null both when no domain exists and when the domain is not a
            // Component; either case returns false.
            if (component == null)
            {
                return false;
            }
            return LogicalDevices.ReconfigureLogicalComponentAlias(component, alias);
        }
        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            // The label association is removed before any domain check, so it is dropped even when
            // the steps below return false.
            if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.CivilianCommandTree, address))
            {
                Log.TraceEvent(TraceEventType.Information, 0, $"Successfully de-registered label association for deleted logical {address}.");
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0, $"Unable to de-register a label association for deleted logical {address}.");
            }
            Domain domain = Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }
            DomainName name = Domains.Lookup(domain.Address);
            // A domain whose name resolves to Blank is not deleted, and the call returns false.
            if (name == DomainName.Blank)
            {
                return false;
            }
            Log.TraceEvent(TraceEventType.Information, 0, "Deleting {0} as a logical device.", name);
            bool result = LogicalDevices.DeregisterLogicalDevice(address);
            if (result)
            {
                return true;
            }
            // The warning is logged only when the registry refuses; the earlier false returns log
            // nothing.
            Log.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0} as a logical device.", name);
            return false;
        }
        #endregion
    }
}
