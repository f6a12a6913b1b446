using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Provides access to logical IO network factory operations.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class PathDatabaseEditor : KeepAliveService, ILogicalsFactoryService
	{
		/// <summary>
		/// Service descriptor for the service.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class AssemblyServiceDatabaseEditor : ServiceDescriptor<PathDatabaseEditor, ILogicalsFactoryService> { }

		private static readonly SeverityTraceSource idLength = new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

		private LogicalDevicesRegistry ChangeGroup =>
			ServerInvokerDatabaseEditor.Instance.CloneStore.LogicalDevicesRegistry;

		private static DomainsManager BatchBuildTeltanex =>
			ServerInvokerDatabaseEditor.Instance.CloneStore.Domains;

		/// <summary>
		/// Returns the version of this service.
		/// </summary>
		int ILogicalsFactoryService.LogicalsFactoryServiceVersion() =>
			1;

		/// <summary>
		/// Creates a logical device domain given a logical device definition.
		/// </summary>
		/// <param name="outputID">
		/// The logical device definition.
		/// </param>
		/// <returns>
		/// The address of the created domain.
		/// </returns>
		Address ILogicalsFactoryService.CreateLogical(LogicalDevice outputID)
		{
			// Logged before registration so a failed attempt still shows what was requested.
			idLength.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", outputID);
			// A null result means registration failed; the caller then receives
			// Address.FullyMasked instead of a domain address.
			var msgCount = ChangeGroup.RegisterLogicalDevice(outputID);
			if (msgCount == null)
			{
				idLength.TraceEvent(TraceEventType.Error, 0, "Failed to register {0}.", outputID);
				return Address.FullyMasked;
			}
			// The new domain's name is looked up only for the log line; the returned value is the
			// registered address.
			idLength.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.", BatchBuildTeltanex.Lookup(msgCount.Address), outputID);
			return msgCount.Address;
		}

		/// <summary>
		/// Changes the logical component correspondence for the specified logical device.
		/// </summary>
		/// <param name="outputID">
		/// The address of the logical device.
		/// </param>
		/// <param name="firstLog">
		/// The address of the component domain.
		/// </param>
		/// <returns>
		/// The success status of the action.
		/// </returns>
		bool ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address outputID, Address firstLog)
		{
			// This domain may be null, and it is passed on unchecked; only the logical device side
			// is required to exist.
			var outFunctionValue = BatchBuildTeltanex.GetDomain(firstLog);
			// The target must be a Component; any other domain type, or no domain, gives false
			// without calling the registry.
			var customValue = BatchBuildTeltanex.GetDomain(outputID) as Component;
			return customValue == null ? false : ChangeGroup.ReconfigureLogicalComponentAlias(customValue, outFunctionValue);
		}

		/// <summary>
		/// Deletes the specified logical device domain.
		/// </summary>
		/// <param name="outputID">
		/// The address of the logical device domain.
		/// </param>
		/// <returns>
		/// The success status of the action.
		/// </returns>
		bool ILogicalsFactoryService.DestroyLogical(Address outputID)
		{
			var aggregateInstance = BatchBuildTeltanex.GetDomain(outputID);
			if (aggregateInstance == null)
				return false;
			var loggerHost = BatchBuildTeltanex.Lookup(aggregateInstance.Address);
			// A domain whose name resolves to Blank is refused before any deregistration is
			// attempted.
			if (loggerHost == DomainName.Blank)
				return false;
			idLength.TraceEvent(TraceEventType.Information, 0, "Deleting {0} as a logical device.", loggerHost);
			// Deregistration uses the caller's address, while the log uses the resolved name.
			if (ChangeGroup.DeregisterLogicalDevice(outputID))
				return true;
			idLength.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0} as a logical device.", loggerHost);
			return false;
		}

		public const int keywordsCount = 1;
	}
}
