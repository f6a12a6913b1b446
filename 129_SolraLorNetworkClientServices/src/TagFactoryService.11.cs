/*
 * Lets a remote client create, delete, move and sort global tags in the network manager's
 * registry, with one service object per client session. Each operation logs its attempt and calls
 * the matching registry method. On failure it logs a warning and returns false, while sorting
 * always reports success. The registry is looked up through NetManagerProvider.Instance on each
 * call.
 */
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA . SolraLor;
using PRIRORA . SolraLor . Remote . Tagging;
using PRIRORA . RemotingFramework;
using PRIRORA . Severity;
using PRIRORA . NetworkUtils;
using System.ComponentModel . Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// This service is used to create, delete, move and sort global tags on the host.
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode . PerSession )]
	internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService, IKeepAlive
	{
		#region Service Descriptor

#pragma warning disable 1591
		/// <summary>
		/// Collected by ServiceBootstrapper, which builds and opens this service at startup.
		/// </summary>
		[Export( typeof( IDescribesService ) )]
#pragma warning restore 1591
		private class Descriptor : ServiceDescriptor< TagFactoryService, ITagFactoryService > {}

		#endregion

		#region Service Versioning

		/// <summary>
		/// The version of the host this service was compiled against.
		/// </summary>
		public const int ClassVersion = 1;

		/// <summary>
		/// Gets the version of this service.
		/// </summary>
		/// <returns>The version of the host this service was compiled against.</returns>
		public int TagFactoryServiceVersion()
		{
			return ClassVersion;
		}

		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TagFactoryService()
		{
		}

		/// <summary>
		/// The Information level lets both the attempt messages and the failure warnings through.
		/// </summary>
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource( "TagFactoryService", SourceLevels.Information );
		/// <summary>
		/// Not cached, so every call sees the provider's current registry. It throws if the
		/// provider has not been created.
		/// </summary>
		private PRIRORA.SolraLor.Tagging.GlobalTagsRegistry GlobalTags
		{
			get
			{
				return NetManagerProvider.Instance.NetManager.GlobalTagsRegistry;
			}
		}
		bool ITagFactoryService.CreateGlobalTag(string name, bool topLevel)
		{
			// Example: name "Zone" with topLevel true gives: global tag "Zone" (top level: True).
			// The attempt message and the failure message share this text.
			var messageToLog = string.Format( "global tag \"{0}\" (top level: {1})", name, topLevel );
			Trace.TraceEvent( TraceEventType.Information, 0, "Creating {0}.", messageToLog );
			// A null result from RegisterTag counts as failure.
			if ( GlobalTags.RegisterTag( name, topLevel ) != null )
				return true;
			Trace.TraceEvent( TraceEventType.Warning, 0, "Failed to create {0}.", messageToLog );
			return false;
		}

		bool ITagFactoryService.DeleteGlobalTag(string name)
		{
			var messageToLog = string.Format( "global tag \"{0}\".", name );
			Trace.TraceEvent( TraceEventType.Information, 0, "Deleting {0}.", messageToLog );
			if ( GlobalTags.DeregisterTag( name ) )
				return true;
			Trace.TraceEvent( TraceEventType.Warning, 0, "Failed to delete {0}.", messageToLog );
			return false;
		}

		bool ITagFactoryService.MoveGlobalTag(string name, int newIndex)
		{
			var messageToLog = string.Format( "global tag \"{0}\" to {1}.", name, newIndex );
			Trace.TraceEvent( TraceEventType.Information, 0, "Moving {0}.", messageToLog );
			// Whether an out-of-range index fails is decided by ReorderTag; this method only
			// reports the result.
			if ( GlobalTags.ReorderTag( name, newIndex ) )
				return true;
			Trace.TraceEvent( TraceEventType.Warning, 0, "Failed to move {0}.", messageToLog );
			return false;
		}

		bool ITagFactoryService.SortGlobalTags(bool ascending, bool recursive)
		{
			// SortTags returns nothing, so success is reported unconditionally.
			GlobalTags.SortTags( ascending, recursive );
			return true;
		}
	}
}
