/*
 * Keeps the router's LAN routes for Dante destinations in step with each destination's
 * subscription. RefreshAllRoutesFromSources turns a batch of sources into dests through
 * ActionOptionsDirectoryManager.SortStore, then updates each dest.
 * UpdateRouterUsingCurrentSubscription resolves source and destination addresses for one dest. On
 * success it makes a route if XmlFileDirectoryManager.ConnectToolbox allows it; on failure it may
 * drop the shadow routes within the destination's domain. The optional activity handler is told
 * about routes that were unmade or replaced.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Maintains dest LAN routes that match subscription status. 
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SubscriptionRouteMatcher
	{
		readonly Router _router;
		readonly DanteIoRegistry _ioRegistry = DanteIoRegistry.Instance;
		readonly IHandlesDanteNetworkRoutingActivity _activityHandler;

		/// <summary>
		/// AllowDefault lets composition succeed without an activity handler. This is why every use
		/// of _activityHandler tolerates null.
		/// </summary>
		[ImportingConstructor]
		private SubscriptionRouteMatcher(Router router, 
			[Import(AllowDefault = true)]
			IHandlesDanteNetworkRoutingActivity activityHandler)
		{
			_router = router;
			_activityHandler = activityHandler;
		}

		static TraceSource Trace
		{
			get
			{
				return DanteRoutingTraceSource.Trace;
			}
		}

		public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
		{
			PriroraAssert.Assert(audioSources != null, "audioSources != null");
			Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");
			// ToArray forces every update to run now. Without it, the lazy Select would run only
			// if something enumerated it, so routes would not be updated while Information tracing
			// is off.
			var results =
				ActionOptionsDirectoryManager.SortStore(audioSources, _ioRegistry)
					.Select(UpdateRouterUsingCurrentSubscription)
					.ToArray();
			if (results.Length == 0)
			{
				return;
			}
			// Grouping is done only when Information tracing is enabled. It produces one entry per
			// distinct result; for example, two Performed and one Failed give "2 result:
			// Performed" and "1 result: Failed".
			if (Trace.Switch.ShouldTrace(TraceEventType.Information))
			{
				var resultGroups = results
					// Group results by result value.
					.GroupBy(result => result) 
					// ReSharper disable once MergeClosures
					.Select(group => string.Format("{0} result: {1}", group.Count(), group.Key))
					.AsString(false, true, " ");
				Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.", resultGroups);
			}
		}

		public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
		{
			PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");
			Address source;
			Address destination;
			var addressedChannelsResult = ActionOptionsDirectoryManager.SaveReference(danteAudioDest, Trace, out source, out destination);
			if (addressedChannelsResult != Result.Performed)
			{
				//Unable to make a LAN route matching the dest
				if (addressedChannelsResult == Result.Failed)
				{
					//No relevant source or subscription exists.
					if (!destination.IsFullyMasked && !ActionOptionsDirectoryManager.ReplaceDomain(danteAudioDest))
					{
						//Unable to make a LAN route or trigger subscription setting.
						if (!XmlFileDirectoryManager.SortStore(destination))
						{
							//No current LAN route exists to be removed.
							return Result.Performed;
						}
						// The host id is read before the drop so that the same id is passed both
						// to DropAllShadowRoutesWithinDomain and to the handler.
						var hostId = XmlFileDirectoryManager.DisconnectEditor(destination);
						var matchingRoutes = _router.RoutingServer.DropAllShadowRoutesWithinDomain(destination, hostId, "UpdateRouterUsingCurrentSubscription");
						if (matchingRoutes.Count == 0)
						{
							return Result.Performed;
						}
						_activityHandler?.HandleRoutesUnmade(matchingRoutes, hostId);
						// Only the Value of the first dropped entry is returned. When several
						// routes are dropped, the others' results are not reported to the caller.
						return matchingRoutes.First().Value;
					}
				}
				//The dest LAN route matches the subscription (or no result can be obtained).
				return addressedChannelsResult;
			}
			// Declining to make a route still counts as Performed, so a subscription that needs no
			// new route is not reported as a failure.
			if (!XmlFileDirectoryManager.ConnectToolbox(_router, source, destination))
			{
				Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} not making a new route ({1} to {2}) to match subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", source, destination);
				return Result.Performed;
			}
			Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} making Route ({1} to {2}) to match valid subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", source, destination);
			Route route;
			var routingResult = XmlFileDirectoryManager.BatchBuildServer(_router, source, destination, out route);
			// The handler is notified whenever a route object comes back, whatever routingResult
			// says.
			if (route != null && _activityHandler != null)
			{
				var hostId = XmlFileDirectoryManager.DisconnectEditor(destination);
				_activityHandler.HandleRouteReplaced(route, hostId);
			}
			return routingResult;
		}
	}
}
