/*
 * Lets remote clients create, realias and destroy logical devices in the shared network model,
 * reached through NetworkModel.Instance. Creation registers the device and returns the slot's
 * address, with Address.FullyMasked as the failure value. Destruction first drops any Network
 * label association for the address. It then deregisters the device only if the address resolves
 * to a domain with a non-blank name. All operations catch and log exceptions, clear the thread
 * debug name in finally, and report failure instead of throwing to the client.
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
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
	{
		public const Int32 Version = 1;

		readonly static SeverityTraceSource log = new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

		/// <summary>
		/// Read through NetworkModel.Instance on each access, so the shared NetworkModel must have
		/// been constructed before any call arrives.
		/// </summary>
		LogicalDevicesRegistry LogicalDevices => NetworkModel.Instance.Manager.LogicalDevicesRegistry;

		static DomainsManager Domains => NetworkModel.Instance.Manager.Domains;



		Int32 ILogicalsFactoryService.LogicalsFactoryServiceVersion() => Version;

		Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LogicalsFactoryService.CreateLogical");

				log.TraceEvent(TraceEventType.Information, default, $"Creating {device}.");

				Slot slot = LogicalDevices.RegisterLogicalDevice(device);

				if (slot == null)
				{
					log.TraceEvent(TraceEventType.Error, default, $"Failed to register {device}.");
					// FullyMasked is the failure value callers must check for, since no exception
					// reaches them.
					return Address.FullyMasked;
				}

				log.TraceEvent(TraceEventType.Information, default, $"Registered {Domains.Lookup(slot.Address)} for {device}.");

				return slot.Address;
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILogicalsFactoryService.CreateLogical)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return Address.FullyMasked;
		}

		Boolean ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address movedAddress, Address existingAddress)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LogicalsFactoryService.ReplaceLogicalComponentAlias");

				Domain existingDomain = Domains.GetDomain(existingAddress);

				// The as-cast yields null both when the address has no domain and when the domain
				// is not a Component, and either case returns false. existingDomain is passed on
				// as found.
				Component movedComponent = Domains.GetDomain(movedAddress) as Component;

				if (movedComponent == null)
					return false;

				return LogicalDevices.ReconfigureLogicalComponentAlias(movedComponent, existingDomain);
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILogicalsFactoryService.ReplaceLogicalComponentAlias)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		Boolean ILogicalsFactoryService.DestroyLogical(Address address)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LogicalsFactoryService.DestroyLogical");

				// The label association is removed before the domain checks, so it is gone even
				// when a later step returns false. Its outcome is only logged and never changes
				// the result.
				if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Network, address))
					log.TraceEvent(TraceEventType.Information, default, $"Successfully de-registered label association for deleted logical {address}.");
				else
					log.TraceEvent(TraceEventType.Information, default, $"Unable to de-register a label association for deleted logical {address}.");

				Domain domain = Domains.GetDomain(address);

				if (domain == null)
					return false;

				DomainName domainName = Domains.Lookup(domain.Address);

				// A domain whose name lookup yields Blank is treated as not deletable and reported
				// as failure.
				if (domainName == DomainName.Blank)
					return false;

				log.TraceEvent(TraceEventType.Information, default, $"Deleting {domainName} as a logical device.");

				if (LogicalDevices.DeregisterLogicalDevice(address))
					return true;

				log.TraceEvent(TraceEventType.Warning, default, $"Failed to delete {domainName} as a logical device.");
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILogicalsFactoryService.DestroyLogical)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}


		[Export(typeof(IDescribesService))]
		class LogicalsFactoryServiceDescriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
		{ }
	}
}
