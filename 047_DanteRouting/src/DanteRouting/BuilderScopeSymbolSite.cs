using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Reacts to changes in the network or router by updating the other as necessary to match subscriptions to routes.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SubscriptionRouteMatcher
	{
		private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;
		private readonly Router router;
		private readonly IHandlesDanteNetworkRoutingActivity? activityHandler;

		/// <summary>
		/// The trace source to use.
		/// </summary>
		private static TraceSource Trace => DanteRoutingTraceSource.Trace;

		[ImportingConstructor]
		private SubscriptionRouteMatcher(Router router, [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity? activityHandler)
		{
			this.router = router;
			this.activityHandler = activityHandler;
		}

		/// <summary>
		/// Brings the routes of every subscribed dest of the given sources in line with its subscription.
		/// </summary>
		public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
		{
			PriroraAssert.Assert(audioSources != null, scope: "audioSources != null");

			Trace.TraceEvent(TraceEventType.Information, id: 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");
			// ToArray forces every dest to be updated here, before the early return on an empty
			// result, rather than lazily.
			Result[] results = (from dest in audioSources.GetSubscribedDests(ioRegistry)
				select UpdateRouterUsingCurrentSubscription(dest)).ToArray();
			if (results.Length == 0)
				return;

			// The summary grouping is only built when Information tracing is on, so quiet runs
			// skip the extra work.
			if (!Trace.Switch.ShouldTrace(TraceEventType.Information))
				return;
			// Groups identical results, e.g. three Source and one RouteExists give "3 result:
			// Source 1 result: RouteExists".
			string summary = (from result in results
				group result by result into resultGroup
				select $"{resultGroup.Count()} result: {resultGroup.Key}").AsString(false, true, " ", null, null);
			Trace.TraceEvent(TraceEventType.Information, id: 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.", summary);
		}

		public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
		{
			PriroraAssert.Assert(danteAudioDest != null, scope: "danteAudioDest != null");

			if (!danteAudioDest.IsSubscribed())
				activityHandler?.HandleNoSubscription(danteAudioDest);

			Result result = danteAudioDest.GetAddressesEquivalentToSubscription(Trace, out Address sourceAddress, out var subscriptionAddress);
			// Only an unsubscribed dest whose subscription address is not fully masked drops its
			// stale shadow routes; a subscribed dest with an invalid source falls through and
			// returns InvalidSource unchanged.
			if (result == Result.InvalidSource && !subscriptionAddress.IsFullyMasked && !danteAudioDest.IsSubscribed())
			{
				if (!SubscriptionShadowRouting.CanTransmit(subscriptionAddress))
					return Result.Source;

				HostID dest = SubscriptionShadowRouting.GetHostId(subscriptionAddress);
				// Drops every shadow route for this subscription address and its host within the
				// domain, so a stale route cannot survive beside a newer one.
				var unmadeRoutes = router.RoutingServer.DropAllShadowRoutesWithinDomain(subscriptionAddress, dest, "UpdateRouterUsingCurrentSubscription");
				if (unmadeRoutes.Count == 0)
					return Result.Source;

				activityHandler?.HandleRoutesUnmade(unmadeRoutes, dest);

				// Several routes may be dropped but only the first entry's result is reported to
				// the caller.
				return unmadeRoutes.First().Value;
			}

			// Any result other than Source means no usable source address was found, so no route
			// is attempted.
			if (result != Result.Source)
				return result;

			var validSubscription = router.CanMakeShadowRoute(sourceAddress, subscriptionAddress);
			// Written as "!= false" to test the bool result; any true result proceeds to make the
			// route.
			if (validSubscription != false)
				Trace.TraceEvent(TraceEventType.Verbose, id: 0, "{0} making Route ({1} to {2}) to match valid subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", sourceAddress, subscriptionAddress);
			else
			{
				Trace.TraceEvent(TraceEventType.Verbose, id: 0, "{0} not making a new route ({1} to {2}) to match subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", sourceAddress, subscriptionAddress);
				return Result.Source;
			}

			Route shadowRoute;
			var routeResult = router.MakeSubscriptionShadowRoute(sourceAddress, subscriptionAddress, out shadowRoute);
			// A null shadow route means nothing was recorded, so the handler is not told of a
			// replacement even when one is present.
			if (shadowRoute == null || activityHandler == null)
				return routeResult;

			HostID clientId = SubscriptionShadowRouting.GetHostId(subscriptionAddress);
			activityHandler.HandleRouteReplaced(shadowRoute, clientId);
			return routeResult;
		}
	}

	/// <summary>
	/// Router extension for making best-path routes for subscriptions.
	/// Our policy is to create (shadow) routes that match subscriptions as closely as possible without replacing physical routes,
	/// of which there is typically only one per dest address.
	/// </summary>
	internal static class SubscriptionShadowRouting
	{
		/// <summary>
		/// The router behaviour to use when making shadow routes for subscriptions.
		/// </summary>
		private static readonly RoutingBehaviour ShadowRouteBehaviour = new RoutingBehaviour(
			FailurePolicy.CancelOnNoClient,
			ShadowRouteReplaceMode,
			false);

		/// <summary>
		/// Whether a shadow route may be made from the source address to the subscription address.
		/// </summary>
		public static bool CanMakeShadowRoute(this Router router, Address source, Address subscription)
		{
			if (!CanTransmit(source))
				return false;

			if (!CanTransmit(subscription))
				return false;

			// A source and subscription already routed to each other get no second shadow route.
			if (RouteDatabase.Instance.AreRoutedToEachOther(source, subscription))
				return false;

			return true;
		}

		/// <summary>
		/// AddNewRoute lets shadow routes sit beside existing physical routes instead of replacing
		/// them.
		/// </summary>
		private const ReplaceMode ShadowRouteReplaceMode = ReplaceMode.AddNewRoute;

		public static bool CanTransmit(Address address)
		{
			Domain domain = NetManager.Instance.Domains.GetDomain(address);
			// An address outside any known domain, or in a domain without the CanTransmit layer,
			// cannot take part in a shadow route.
			return domain != null && domain.Layers.HasBitFlag(Layers.CanTransmit);
		}

		public static HostID GetHostId(Address address)
		{
			return address.HostID;
		}

		/// <summary>
		/// Creates copy a of the Router's best Route from the source to the dest, except the copy uses the given subscription as its dest address.
		/// </summary>
		public static Result MakeSubscriptionShadowRoute(
			this Router router,
			Address source,
			Address subscription,
			out Route shadowRoute)
		{
			var trace = DanteRoutingTraceSource.Trace;

			HostID clientId = GetHostId(subscription);
			var specifier = new AddressedRoutesSpecifier(source, subscription)
			{
				ClientId = clientId,
				Behaviour = ShadowRouteBehaviour,
			};

			// RouteExists and NoClientNotified are logged as information rather than errors; only
			// Source counts as plain success.
			var result = router.RoutingServer.RecordShadowRoute(specifier, Signals.Audio, out shadowRoute);
			switch (result)
			{
				case Result.RouteExists:
					trace.TraceEvent(TraceEventType.Information, id: 0, "{0} Router already has route from {1} to {2}.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, subscription);
					break;
				case Result.NoClientNotified:
					trace.TraceEvent(TraceEventType.Information, id: 0, "{0} made equivalent Route {1} to {2} but Client could not be notified.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, subscription);
					break;
				default:
					if (result == Result.Source)
						trace.TraceEvent(TraceEventType.Verbose, id: 0, "{0} routed {1} to {2} OK.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, subscription);
					else
						trace.TraceEvent(TraceEventType.Error, id: 0, "{0} failed routing {1} to {2}: {3}.", "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, subscription, result);

					break;
			}

			return result;
		}
	}
}
