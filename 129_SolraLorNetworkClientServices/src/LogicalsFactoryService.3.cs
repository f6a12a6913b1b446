/*
 * Remote clients use these operations to create and destroy logical devices and to point a logical
 * component at a different alias domain. Each operation reaches the current NetManager's
 * LogicalDevicesRegistry and DomainsManager through NetManagerProvider and traces what it does.
 * Failures and caught exceptions map to a sentinel result: Address.FullyMasked for creation and
 * false for the other operations. Destroying a logical first removes any well-known label
 * association for its address, then deregisters the device itself.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService, IKeepAlive
    {
        public LogicalsFactoryService() { }

        public const int Version = 1;

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

        /// <summary>
        /// Resolved through NetManagerProvider.Instance on every access, so it depends on the
        /// container having already created the provider. ServiceHostBootstrapper imports the
        /// provider before it opens any service.
        /// </summary>
        LogicalDevicesRegistry LogicalDevicesRegistry
        {
            get { return NetManagerProvider.Instance.Manager.LogicalDevicesRegistry; }
        }

        /// <summary>
        /// Static because it reads only the shared provider; like the registry property, it is
        /// fetched fresh on each use.
        /// </summary>
        static DomainsManager Domains
        {
            get { return NetManagerProvider.Instance.Manager.Domains; }
        }

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion() { return Version; }

        Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.CreateLogical");
                LogicalsFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                    "Creating {0}.", device);
                // A null slot means the registry refused the device. It becomes the FullyMasked
                // sentinel, which callers must treat as meaning no address was assigned.
                Slot slot = LogicalDevicesRegistry.RegisterLogicalDevice(device);
                if (slot == null)
                {
                    LogicalsFactoryService.trace.TraceEvent(TraceEventType.Error, 0,
                        "Failed to register {0}.", device);
                    return Address.FullyMasked;
                }
                LogicalsFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                    "Registered {0} for {1}.", Domains.Lookup(slot.Address), device);
                return slot.Address;
            }
            catch (Exception e)
            {
                LogicalsFactoryService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("CreateLogical: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached only after an exception, and gives the same FullyMasked result as a refused
            // registration.
            return Address.FullyMasked;
        }

        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address componentAddress, Address aliasAddress)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.ReplaceLogicalComponentAlias");

                // Only the component lookup is tested below; the alias domain goes to
                // ReconfigureLogicalComponentAlias exactly as GetDomain returned it.
                Domain domain = Domains.GetDomain(aliasAddress);
                // The as-cast yields null both when no domain exists at componentAddress and when
                // the domain there is not a Component. Either case returns false.
                var component = Domains.GetDomain(componentAddress) as Component;
                if (component == null)
                {
                    return false;
                }
                return LogicalDevicesRegistry.ReconfigureLogicalComponentAlias(component, domain);
            }
            catch (Exception e)
            {
                LogicalsFactoryService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("ReplaceLogicalComponentAlias: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        bool ILogicalsFactoryService.DestroyLogical(Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.DestroyLogical");
                // The label association is removed first and its outcome is only traced. It is
                // therefore dropped even when the checks below return false and the device itself
                // stays registered.
                if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.WellKnown, address))
                {
                    LogicalsFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                        string.Format("Successfully de-registered label association for deleted logical {0}.",
                                      address));
                }
                else
                {
                    LogicalsFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                        string.Format("Unable to de-register a label association for deleted logical {0}.",
                                      address));
                }

                Domain domain = Domains.GetDomain(address);
                // An unknown address, or a domain with no name, ends the call with false before
                // anything is deregistered from the device registry.
                if (domain == null)
                {
                    return false;
                }
                DomainName domainName = Domains.Lookup(domain.Address);
                if (domainName == DomainName.Blank)
                {
                    return false;
                }
                LogicalsFactoryService.trace.TraceEvent(TraceEventType.Information, 0,
                    "Deleting {0} as a logical device.", domainName);
                // True only when the registry actually deregistered the device; otherwise a
                // warning is traced and the shared false return below applies.
                if (LogicalDevicesRegistry.DeregisterLogicalDevice(address))
                {
                    return true;
                }
                LogicalsFactoryService.trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to delete {0} as a logical device.", domainName);
            }
            catch (Exception e)
            {
                LogicalsFactoryService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("DestroyLogical: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// Exported like the other service descriptors, so ServiceHostBootstrapper hosts this
        /// service.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }
    }
}
