/*
 * Lets each client session create, delete, move and sort global tags in the NetManager's
 * GlobalTagsRegistry. Each operation except sorting logs the attempt at Information level and logs
 * a Warning before returning false when the registry reports failure.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
		/// <summary>
		/// PerSession gives each client session its own instance, while the static trace source and
		/// the registry reached through NetManagerComponent are shared by all of them.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
internal sealed class TagFactoryService: KeepAliveService, ITagFactoryService
{
	private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TagFactoryService", SourceLevels.Information);
	private GlobalTagsRegistry GlobalTags {
		get {
			return NetManagerComponent.Instance.Manager.GlobalTagsRegistry;
		}
	}
	public int TagFactoryServiceVersion() {
		return TAG_FACTORY_SERVICE_VERSION;
	}
	public const int TAG_FACTORY_SERVICE_VERSION = 1;
	/// <summary>
	/// A null tag from RegisterTag is the only failure signal checked; any exception from the
	/// registry propagates to the caller without the warning being logged.
	/// </summary>
	bool ITagFactoryService.CreateGlobalTag(string name, bool topLevel) {
		string message = $"global tag \"{name}\" (top level: {topLevel})";
		traceSource.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", message);
		GlobalTag tag = GlobalTags.RegisterTag(name, topLevel);
		if (tag != null) {
			return (true);
		}
		traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create {0}.", message);
		return (false);
	}
	/// <summary>
	/// Success depends solely on DeregisterTag's boolean result, so a name not in the registry is
	/// reported only through the false return and the warning.
	/// </summary>
	bool ITagFactoryService.DeleteGlobalTag(string name) {
		string message = $"global tag \"{name}\".";
		traceSource.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", message);
		Boolean deleted = GlobalTags.DeregisterTag(name);
		if (deleted == true) {
			return (true);
		}
		traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0}.", message);
		return (false);
	}
	/// <summary>
	/// newPosition is passed through unchecked, so any range rule is left to ReorderTag and shows
	/// up here only as a false result.
	/// </summary>
	bool ITagFactoryService.MoveGlobalTag(string name, int newPosition) {
		string message = $"global tag \"{name}\" to {newPosition}.";
		traceSource.TraceEvent(TraceEventType.Information, 0, "Moving {0}.", message);
		if (GlobalTags.ReorderTag(name, newPosition)) {
			return (true);
		}
		traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to move {0}.", message);
		return (false);
	}
	/// <summary>
	/// Returns true in every case that does not throw, and nothing is logged for sorting.
	/// </summary>
	bool ITagFactoryService.SortGlobalTags(bool descending, bool secondary) {
		GlobalTags.SortTags(descending, secondary);
		return (true);
	}
	[Export(typeof(IDescribesService))]
	private class Descriptor: ServiceDescriptor<TagFactoryService, ITagFactoryService>
	{
	}
}
}
