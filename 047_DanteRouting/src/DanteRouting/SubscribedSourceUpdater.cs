/*
 * Brings router shadow routes in line with current Dante subscriptions.
 * RefreshAllRoutesFromSources maps a batch of sources to dests and runs
 * MakeSubscriptionShadowRoute on each. MakeSubscriptionShadowRoute gets an address pair from
 * DanteAudioSubscriptionResolver. When a subscription resolves, it records a matching shadow route
 * unless the pair fails the routing checks. When the resolver reports no route, it drops the
 * shadow routes in the dest's domain. The activity handler is optional, so replaced or dropped
 * routes are reported only when one was supplied.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.RouteManagement;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DanteRouting {
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	sealed class SubscribedSourceUpdater
	{
		const string UpdateRouterUsingCurrentSubscriptionTag = "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:";

		static TraceSource Trace => DanteRoutingTraceSource.Trace;

		readonly DanteIORegistry ioRegistry;
		readonly IRoutingContext context;
		readonly DanteAudioSubscriptionResolver subscriptionResolver;
		readonly IHandlesDanteNetworkRoutingActivity handlerOfRoutingActivity;


		#region Constructor

		[ImportingConstructor]
		SubscribedSourceUpdater(
			DanteIORegistry ioRegistry,
			IRoutingContext context,
			DanteAudioSubscriptionResolver subscriptionResolver,
			[Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity handlerOfRoutingActivity) {

			this.ioRegistry = ioRegistry;
			this.context = context;
			this.subscriptionResolver = subscriptionResolver;

			this.handlerOfRoutingActivity = handlerOfRoutingActivity;
		}

		#endregion // Constructor

		public void RefreshAllRoutesFromSources(IDanteAudioSource[] enqueued) {
			Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

			var enqueuedDests = PaneLoader.IncreaseAction(enqueued, ioRegistry);
			// ToArray forces every dest to be processed here; left deferred, routes would only be
			// made when the trace branch below enumerated the results.
			var results = enqueuedDests.Select(MakeSubscriptionShadowRoute).ToArray();

			if (results.Length == 0) 
				return;

			if (Trace.Switch.ShouldTrace(TraceEventType.Information)) {
				// Counts each distinct result, e.g. results Ok, Ok, NoRouteToDestination become "2
				// result: Ok" and "1 result: NoRouteToDestination"; built only when Information
				// tracing is on.
				var text = results.GroupBy(result => result, result => result, (result, resultsOfEqualResults) => $"{resultsOfEqualResults.Count()} result: {result}").AsString(false, true, " ");
				Trace.TraceEvent(TraceEventType.Information, 0, $"SubscriptionRouteMatcher.RefreshAllRoutesFromSources {text}.");
			}
		}

		public Result MakeSubscriptionShadowRoute(IDanteAudioDest dest) {

			var resultOfTryFindAddressPairForSubscription = subscriptionResolver.TryFindAddressPairForSubscription(dest, out var subscribedToAddress, out var destAddress);
			switch (resultOfTryFindAddressPairForSubscription) {
			case Result.Ok:
				// An invalid address or an existing route is not a failure: nothing changes and Ok
				// is reported.
				if (!context.IsValidForRoutingDownstream(subscribedToAddress, destAddress)) {
					Trace.TraceEvent(TraceEventType.Verbose, 0, $"{UpdateRouterUsingCurrentSubscriptionTag} not making a new route ({subscribedToAddress} to {destAddress}) to match subscription.");
					return Result.Ok;
				}
				Trace.TraceEvent(TraceEventType.Verbose, 0, $"{UpdateRouterUsingCurrentSubscriptionTag} making Route ({subscribedToAddress} to {destAddress}) to match valid subscription.");
				var resultMakingShadowRoute = context.RecordShadowRouteBetweenAddresses(
					subscribedToAddress,
					destAddress,
					out Route routeDroppedBecauseReplaced);
				// Both checks are needed: the server may replace nothing, and the handler import
				// allows a null default.
				if (routeDroppedBecauseReplaced != null && handlerOfRoutingActivity != null) {
					var hostIdOfDest = destAddress.HostID;
					handlerOfRoutingActivity.HandleRouteReplaced(
						routeDroppedBecauseReplaced,
						hostIdOfDest
					);
				}
				return resultMakingShadowRoute;
			case Result.NoRouteToDestination:
				// A fully masked dest address names no domain to clear, so the resolver's result
				// is passed on.
				if (destAddress.IsFullyMasked) 
					return resultOfTryFindAddressPairForSubscription;
				if (PaneLoader.ClonePane(dest))
					return resultOfTryFindAddressPairForSubscription;
				// A dest outside a valid INS domain has no shadow routes to drop here, so this is
				// reported as success.
				if (!context.IsValidNetAddress(destAddress))
					return Result.Ok;
				var hostId = destAddress.HostID;
				var dropped = context.RoutingServer.DropAllShadowRoutesWithinDomain(destAddress, hostId, "UpdateRouterUsingCurrentSubscription");
				if (dropped.Count == 0) return Result.Ok;
				handlerOfRoutingActivity?.HandleRoutesUnmade(dropped, hostId);
				// Only the value of the first dropped entry becomes the returned result.
				return dropped.First().Value;
			default:
				// Other codes, such as UnmatchedDestination, are returned unchanged.
				return resultOfTryFindAddressPairForSubscription;
			}
		}
	}
}
