/*
 * Lets a client create, delete, move and sort the global tags, each session getting its own
 * instance. Every operation except sorting logs an Information event before it calls the registry
 * and a Warning when the registry reports failure, then returns the registry's result as a bool.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
	internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
	{
		public const int CurrentTagFactoryServiceVersion = 1;

		/// <summary>
		/// The source is created at the Information level, so these information and warning events
		/// reach its listeners.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "TagFactoryService", SourceLevels.Information );

		[Export( typeof( IDescribesService ) )]
		private class TagFactoryServiceDescriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService> {}

		private GlobalTagsRegistry GlobalTagsRegistry
		{
			get { return NetManagerProvider.Instance.NetManager.GlobalTagsRegistry; }
		}

		public int TagFactoryServiceVersion()
		{
			return CurrentTagFactoryServiceVersion;
		}

		bool ITagFactoryService.CreateGlobalTag( String name, bool isTopLevel )
		{
			// For name "Red" and isTopLevel true this gives global tag "Red" (top level: True),
			// which is logged as Creating global tag "Red" (top level: True).
			String description = String.Format( "global tag \"{0}\" (top level: {1})", name, isTopLevel );
			trace.TraceEvent( TraceEventType.Information, 0, "Creating {0}.", description );

			// RegisterTag signals failure by returning null, and any non-null result counts as
			// success.
			if ( GlobalTagsRegistry.RegisterTag( name, isTopLevel ) != null )
			{
				return true;
			}

			trace.TraceEvent( TraceEventType.Warning, 0, "Failed to create {0}.", description );
			return false;
		}

		bool ITagFactoryService.DeleteGlobalTag( String name )
		{
			String description = String.Format( "global tag \"{0}\".", name );
			trace.TraceEvent( TraceEventType.Information, 0, "Deleting {0}.", description );

			if ( GlobalTagsRegistry.DeregisterTag( name ) )
			{
				return true;
			}

			trace.TraceEvent( TraceEventType.Warning, 0, "Failed to delete {0}.", description );
			return false;

		}

		bool ITagFactoryService.MoveGlobalTag( String name, int newPosition )
		{
			String description = String.Format( "global tag \"{0}\" to {1}.", name, newPosition );
			trace.TraceEvent( TraceEventType.Information, 0, "Moving {0}.", description );

			// The position is passed to ReorderTag unchecked, so the registry alone decides
			// whether it is in range.
			if ( GlobalTagsRegistry.ReorderTag( name, newPosition ) )
			{
				return true;
			}

			trace.TraceEvent( TraceEventType.Warning, 0, "Failed to move {0}.", description );
			return false;
		}

		/// <summary>
		/// Sorting is not logged, and it returns true whatever SortTags does unless SortTags
		/// throws.
		/// </summary>
		bool ITagFactoryService.SortGlobalTags( bool isAscending, bool caseSensitive )
		{
			GlobalTagsRegistry.SortTags( isAscending, caseSensitive );
			return true;
		}
	}
}
