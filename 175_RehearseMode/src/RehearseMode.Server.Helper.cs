/*
 * Coalesces changes from three sources through a Batcher: the server site's channel block ids, the
 * rehearsal paths configuration, and additions or removals in the route database. For each batch
 * it raises both route-name events. Subscribers then read ClearView or ClearStore, which build
 * labels on demand for routes that end on the current recorder's channels. The batcher does no
 * name building itself; it only decides when listeners are told to read the names again.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Route = PRIRORA.RoutingEngine.Route;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal class ServerHelperActivityQueue
	{

		#region Nested Class

		/// <summary>
		/// None is never fed to the batcher; OnNotificationsBatched asserts it is absent.
		/// </summary>
		private enum NotificationSource
		{
			None,
			ChannelBlockIdsChanged,
			PathConfigurationChanged,
			RecorderRoutesChanged
		}
		#endregion

		private const int BatchWindow = 50;

		/// <summary>
		/// Both trace sources are static, so all instances share their switches and output.
		/// </summary>
		private static SeverityTraceSource trace = new SeverityTraceSource( "ChannelBlockRouteNamesMonitor", SourceLevels.Information );
		private static SeverityTraceSource batcherTrace = new SeverityTraceSource( "ChannelBlockRouteNamesMonitorBatcher", SourceLevels.Information );
		private readonly ServerSiteActivityQueue serverSite;
		private readonly Batcher<NotificationSource> notificationBatcher;

		public ServerHelperActivityQueue( ServerSiteActivityQueue serverSite )
		{
			// The batcher is created before any of the subscriptions below, because each handler
			// passes its event straight to notificationBatcher.
			notificationBatcher = new Batcher<NotificationSource>( "ChannelBlockRouteNamesUpdateBatcher", batcherTrace, OnNotificationsBatched, BatchWindow );
			this.serverSite = serverSite;
			this.serverSite.rootPropStore += OnChannelBlockIdsChanged;
			RehearsalEnvironment.PathsConfigurationChanged += OnPathsConfigurationChanged;
			RouteDatabase.Instance.AddedRoute += OnRecorderRoutesChanged;
			RouteDatabase.Instance.RemovedRoute += OnRecorderRoutesChanged;

		}

		private void OnChannelBlockIdsChanged( object sender, EventArgs eventArgs )
		{
			notificationBatcher.AddData( NotificationSource.ChannelBlockIdsChanged );
		}
		private void OnPathsConfigurationChanged( object sender, EventArgs eventArgs )
		{
			notificationBatcher.AddData( NotificationSource.PathConfigurationChanged );
		}
		private void OnRecorderRoutesChanged( object sender, RouteEventArgs eventArgs )
		{
			notificationBatcher.AddData( NotificationSource.RecorderRoutesChanged );
		}

		public string[] ClearView
		{
			get { return GetRouteNames( IoStyle.Source ); }
		}

		public string[] ClearStore
		{
			get { return GetRouteNames( IoStyle.Destination ); }
		}

		private string[] GetRouteNames( IoStyle channelIoStyle )
		{
			PriroraAssert.Assert( channelIoStyle != IoStyle.None, "channelIoStyle is IoStyle.None" );

			// No recorder host, or no recorder whose RecorderHostId matches it, yields an empty
			// array rather than null.
			RecorderHostId recorderHostId = serverSite.SearchDisk;
			if ( recorderHostId == RecorderHostId.None ) return Array.Empty<string>();
			Recorder recorder = ProcessSiteActivityQueue.FreeCondition.Where( candidate => candidate.RecorderHostId == recorderHostId ).FirstOrDefault();
			if ( recorder == null ) return Array.Empty<string>();

			// The route list is read once and then scanned for every channel pair, so the work
			// grows as pairs times routes.
			Route[] routes = RouteDatabase.Instance.All;
			System.Collections.Generic.List<string> routeNames = new System.Collections.Generic.List<string>();
			foreach ( PairedIO channelPair in recorder.ChannelPairs )
			{
				PriroraAssert.Assert( channelPair != null, "channelPair is null." );
				foreach ( Route route in routes )
				{
					Address
						componentAddress,
						remoteAddress,
						exceptAddress;
					// For destination names, the channel's Input is matched against each route's
					// destination and the label names the route's source. For source names, the
					// channel's Output is matched against the route's source and the label names
					// its destination.
					if ( channelIoStyle == IoStyle.Destination )
					{
						componentAddress = channelPair.Input;
						remoteAddress = route.Destination.Address;
						exceptAddress = route.Source.Address;
					}
					else
					{
						componentAddress = channelPair.Output;
						remoteAddress = route.Source.Address;
						exceptAddress = route.Destination.Address;
					}
					// Routes whose matched end is FullyMasked are skipped before the equality
					// test.
					if ( remoteAddress.Equals( Address.FullyMasked ) ) continue;

					if ( remoteAddress.Equals( componentAddress ) )
					{
						string deviceDisplayName = DomainDisplayNameGenerator.BuildPhysicalDomainName( exceptAddress, true )?.DisplayDomainName();

						// Ends with no usable display name add nothing, so one channel may
						// contribute zero, one or several names.
						if ( string.IsNullOrWhiteSpace( deviceDisplayName ) ) continue;

						int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber( AssignerRegularity.Path, componentAddress.Slot );

						string ioName = GetComponentLabel( componentAddress );
						// Example: display number 12, component label "L" and device name "Mic"
						// give "12 L: Mic"; with no label the result is "12: Mic".
						if ( !string.IsNullOrWhiteSpace( ioName ) )
							deviceDisplayName = string.Format( "{0} {1}: {2}", displayNumber, ioName, deviceDisplayName );
						else
							deviceDisplayName = string.Format( "{0}: {1}", displayNumber, deviceDisplayName );
						routeNames.Add( deviceDisplayName );
					}
				}
			}
			return routeNames.ToArray();
		}

		public event EventHandler nextReason;

		private void OnSourceRouteNamesChanged()
		{
			nextReason?.Invoke( this, EventArgs.Empty );
		}

		public event EventHandler parentQuery;

		private void OnDestinationRouteNamesChanged()
		{
			parentQuery?.Invoke( this, EventArgs.Empty );
		}

		private void OnNotificationsBatched( NotificationSource[] notificationSources )
		{
			PriroraAssert.Assert( notificationSources != null, "notificationSources is null." );
			PriroraAssert.Assert( !notificationSources.Contains( NotificationSource.None ), $"notificationSources contains value {NotificationSource.None}." );

			// Both events fire once for every batch, whichever sources it contains; the per-source
			// counts below are used only for tracing.
			OnSourceRouteNamesChanged();
			OnDestinationRouteNamesChanged();
			if ( trace.Switch.ShouldTrace( TraceEventType.Verbose ) )
			{
				trace.TraceEvent( TraceEventType.Verbose, 0,
					$"Batched {notificationSources.Length} route name updates together. " +
					$"ChannelBlockIdsChanged: {notificationSources.Count( source => source == NotificationSource.ChannelBlockIdsChanged )}, " +
					$"PathConfigurationChanged: {notificationSources.Count( source => source == NotificationSource.PathConfigurationChanged )}, " +
					$"RecorderRoutesChanged: {notificationSources.Count( source => source == NotificationSource.RecorderRoutesChanged )}." );
			}
		}

		private static string GetComponentLabel( Address channelAddress )
		{
			PriroraAssert.Assert( channelAddress.IsComponent, "channelAddress is not component." );

			string[]
				componentLabels;
			if ( channelAddress.IOStyle == IoStyle.Destination ) componentLabels = DspIoRegistry.Instance.Dests.GetByAddress( channelAddress )?.FormatLabeller.ComponentLabels;
			else componentLabels = DspIoRegistry.Instance.Sources.GetByAddress( channelAddress )?.FormatLabeller.ComponentLabels;

			string result = null;
			// Labels are used only when the registry entry has more than one. A single-label or
			// missing entry gives null, and GetRouteNames then leaves out the label part.
			if ( componentLabels != null && componentLabels.Length > 1 )
			{
				ushort channelComponent = channelAddress.Component;
				PriroraAssert.Assert( channelComponent > 0, "channelComponent should be 1-based." );
				// Component is 1-based: component 2 with labels { "L", "R" } picks "R", and a
				// component past the end of the array leaves the result null.
				if ( componentLabels.Length >= channelComponent ) result = componentLabels[channelComponent - 1];
			}

			return result;
		}
	}
}
