/*
 * Lets remote WCF clients create, re-alias and destroy logical devices, one service instance per
 * session. Each operation uses the DomainsManager to resolve addresses and names, then delegates
 * the change to the LogicalDevicesRegistry. Both managers are read from
 * SolutionQueueGroupAttribute.Instance on every access. Failures come back as sentinel values
 * rather than exceptions: Address.FullyMasked from creation and false from the other operations.
 * Domain names are used only in log messages, except in DestroyLogical, where a blank name stops
 * the removal.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <inheritdoc cref="ILogicalsFactoryService" />
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
	{
		public const int Version = 1;

		[Export(typeof(IDescribesService))]
		class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

		/// <summary>
		/// The <see cref="LogicalDevicesRegistry" /> of the current <see cref="NetManager" />
		/// </summary>
		LogicalDevicesRegistry LogicalDevices
		{
			get { return SolutionQueueGroupAttribute.Instance.ExtractPathAndClearServer.LogicalDevicesRegistry; }
		}

		/// <summary>
		/// The <see cref="DomainsManager" /> of the current <see cref="NetManager" />
		/// </summary>
		static DomainsManager Domains
		{
			get { return SolutionQueueGroupAttribute.Instance.ExtractPathAndClearServer.Domains; }
		}

		/// <inheritdoc cref="ILogicalsFactoryService.LogicalsFactoryServiceVersion" />
		public int LogicalsFactoryServiceVersion()
		{
			return Version;
		}

		/// <inheritdoc cref="ILogicalsFactoryService.CreateLogical" />
		public Address CreateLogical(LogicalDevice device)
		{
			Log.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", device);
			// The registry returns null when it cannot register the device, and otherwise the slot
			// that holds the device's new address.
			Slot slot = LogicalDevices.RegisterLogicalDevice(device);
			if (slot == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to register {0}.", device);
				// Callers must compare the result against Address.FullyMasked to detect a failure.
				return Address.FullyMasked;
			}
			// The lookup happens after registration, so the log shows the name of the newly
			// created domain.
			Log.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.", Domains.Lookup(slot.Address), device);
			return slot.Address;
		}

		/// <inheritdoc cref="ILogicalsFactoryService.ReplaceLogicalComponentAlias" />
		public bool ReplaceLogicalComponentAlias(Address componentAddress, Address aliasAddress)
		{
			// The alias lookup result is passed on as it is, including when no domain exists at
			// aliasAddress.
			var alias = Domains.GetDomain(aliasAddress);
			// Gives false both when the address is unknown and when its domain is not a Component.
			if (!(Domains.GetDomain(componentAddress) is Component component))
			{
				return false;
			}
			return LogicalDevices.ReconfigureLogicalComponentAlias(component, alias);
		}

		/// <inheritdoc cref="ILogicalsFactoryService.DestroyLogical" />
		public bool DestroyLogical(Address address)
		{
			var domain = Domains.GetDomain(address);
			if (domain == null)
			{
				return false;
			}
			var domainName = Domains.Lookup(domain.Address);
			// A domain without a name is refused before any deregistration is attempted.
			if (domainName == DomainName.Blank)
			{
				return false;
			}
			Log.TraceEvent(TraceEventType.Information, 0, "Deleting {0} as a logical device.", domainName);
			// Deregisters by the caller's address argument, not by the resolved domain.Address.
			if (LogicalDevices.DeregisterLogicalDevice(address))
			{
				return true;
			}
			// A failed removal is logged as a Warning, whereas a failed creation is logged as an
			// Error.
			Log.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0} as a logical device.", domainName);
			return false;
		}
	}
}
