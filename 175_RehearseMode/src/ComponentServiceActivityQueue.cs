/*
 * Keeps one DeploymentLoaderActivityQueue built from the RehearseModeClient current, and replaces
 * it whenever the map-change monitor or the domain-registration monitor reports a change. Both
 * handlers end in RebuildPathToSlotAssignments, which swaps the configuration under syncRoot and
 * then raises timerMap. A domain-registration change causes a rebuild only when one of the changed
 * addresses, mapped to a PathId, passes the current configuration's ChangeVector test.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal sealed class ComponentServiceActivityQueue
	{

		private readonly ToolboxServiceActivityQueue mapChangeMonitor;
		private readonly object syncRoot = new object();
		private readonly RehearseModeClient rehearseModeClient;
		private DeploymentLoaderActivityQueue pathsConfiguration;

		internal ComponentServiceActivityQueue( RehearseModeClient rehearseModeClient )
		{
			PriroraAssert.Assert( rehearseModeClient != null, "rehearseModeClient is null." );

			this.rehearseModeClient = rehearseModeClient;
			this.mapChangeMonitor = new ToolboxServiceActivityQueue( rehearseModeClient.RehearsalPathsSpecifier );
			this.mapChangeMonitor.nodeLength += OnMapsChanged;
			SymbolActivityQueue domainRegistrationMonitor = new SymbolActivityQueue( rehearseModeClient.RehearsalPathsSpecifier );
			domainRegistrationMonitor.firstUserData += OnDomainRegistrationChanged;
			// Builds the first configuration, so PathsConfiguration is non-null once construction
			// succeeds; an exception from the build is rethrown out of the constructor.
			RebuildPathToSlotAssignments();
		}

		public event System.EventHandler timerMap;

		private void OnAssignmentsRebuilt()
		{
			timerMap?.Invoke( this, System.EventArgs.Empty );
		}

		public ToolboxServiceActivityQueue ChangeVector
		{
			get
			{
				return mapChangeMonitor;
			}
		}

		private DeploymentLoaderActivityQueue PathsConfiguration
		{
			get
			{
				return pathsConfiguration;
			}
			set
			{
				pathsConfiguration = value;
			}
		}

		private void RebuildPathToSlotAssignments()
		{
			RehearsalEnvironment.Trace.TraceEvent( TraceEventType.Start, 0, "RebuildPathToSlotAssignments" );
			try
			{
				lock ( syncRoot )
				{
					// The new configuration is built before the previous one is disposed, so a failed
					// build leaves the previous one in place, not disposed.
					var newConfiguration = new DeploymentLoaderActivityQueue( rehearseModeClient );
					if ( PathsConfiguration != null ) PathsConfiguration.Dispose();

					PathsConfiguration = newConfiguration;
					// Raised inside the lock, so subscribers see the new configuration already in
					// place, and no other rebuild or ChangeVector check on this object can run
					// until their handlers return.
					OnAssignmentsRebuilt();
				}
			}
			catch ( Exception e )
			{
				RehearsalEnvironment.Trace.TraceEvent( TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}", e.Message );
				// The error is only traced here; rethrowing hands it to the caller, which for the
				// two event handlers is the monitor that raised the event.
				throw;
			}
			finally { RehearsalEnvironment.Trace.TraceEvent( TraceEventType.Stop, 0, "RebuildPathToSlotAssignments" ); }
		}

		private void OnMapsChanged( object sender, RegularitiesEventArgs eventArgs )
		{
			// The ShouldTrace check skips building the AsString text when Information tracing is
			// off.
			if ( RehearsalEnvironment.Trace.Switch.ShouldTrace( TraceEventType.Information ) )
			{
				RehearsalEnvironment.Trace.TraceEvent( TraceEventType.Information, 0, "Handling changed maps of {0}.", eventArgs.AssignerRegularities.AsString() );
			}
			RebuildPathToSlotAssignments();
		}
		private void OnDomainRegistrationChanged( object sender, AssemblyStackActivityQueue eventArgs )
		{
			PriroraAssert.Assert( eventArgs != null, "eventArgs is null." );
			RehearsalEnvironment.Trace.TraceEvent( TraceEventType.Information, 0, "Handling domain registration changes." );

			// Only addresses whose QualifiedTo, cast to int, is 3 or more are kept; an empty
			// result returns without a rebuild.
			PathId[] pathIds = eventArgs.FindStore.Where( address => ( int ) address.QualifiedTo >= 3 ).Select( ToPathId ).ToArray();
			if ( pathIds.Length == 0 ) return;

			bool rebuildNeeded = false;
			// PathsConfiguration is read under syncRoot so a concurrent rebuild cannot swap it
			// mid-test; the rebuild itself runs after the lock is released and takes the lock
			// again.
			lock ( this.syncRoot )
			{
				if ( pathIds.Distinct().Any( PathsConfiguration.ChangeVector ) )
				{
					rebuildNeeded = true;
				}
			}
			if ( rebuildNeeded ) RebuildPathToSlotAssignments();
		}

		private PathId ToPathId( Address address )
		{
			// The regularity is looked up from host and sub-host alone, and the slot is carried
			// over as Regular, so addresses differing in other fields can map to the same PathId;
			// Distinct is applied to the results before the check.
			return new PathId { Regularity = rehearseModeClient.GetRegularityFromAddress( new Address( address.HostID, address.SubHost ) ), Regular = address.Slot };
		}
	}
}
