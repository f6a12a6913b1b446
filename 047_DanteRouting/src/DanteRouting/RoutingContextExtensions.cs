/*
 * Extension helpers on IRoutingContext used when turning subscriptions into shadow routes. An
 * address counts as valid only if the net manager knows its domain and that domain carries the INS
 * layer flag. Routing downstream additionally requires that PaneLoader.BuildMemory reports no
 * existing route between the pair. RecordShadowRouteBetweenAddresses asks the routing server for
 * an AudioDante shadow route using one shared behaviour, with the dest's host ID as client. It
 * logs the outcome at a level chosen by the result and returns the result unchanged.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.DomainNegotiation;
using PRIRORA.RoutingEngine;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting {
	static class RoutingContextExtensions {
		const string MakeSubscriptionShadowRouteTag = "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:";

		/// <summary>
		/// Built once and shared by every shadow route request made through this class.
		/// </summary>
		static readonly RoutingBehaviour makeSubscriptionShadowRouteBehaviour = new RoutingBehaviour(FailurePolicy.FailsOnAnyRefusal, true, false);

		/// <summary>
		/// Checks run in order and stop at the first failure: invalid source, then invalid dest,
		/// then an existing route each give false.
		/// </summary>
		public static bool IsValidForRoutingDownstream(this IRoutingContext context, Address source, Address dest) {
			var isValidAddress = context.IsValidNetAddress(source);
			if (isValidAddress == false) return false;

			var destIsvalid = context.IsValidNetAddress(dest);
			if (destIsvalid == false) return false;

			var hasRouteAlready = PaneLoader.BuildMemory(context, source, dest);
			if (hasRouteAlready) return false;

			return true;
		}

		public static bool IsValidNetAddress(this IRoutingContext context, Address address) {
			var domain = context.NetManager.Domains.GetDomain(address);
			if (domain == null) return false;

			// A known domain without the INS bit, for example one carrying only other layers, is
			// rejected.
			return domain.Layers.HasBitFlag(Layers.INS);
		}

		public static HostID GetHostId(Address source) => source.HostID;

		public static Result RecordShadowRouteBetweenAddresses(this IRoutingContext context, Address sourceAddress, Address destAddress, out Route replacedRoute) {
			var trace = DanteRoutingTraceSource.Trace;
			// The client is identified by the dest address's host, not the source's.
			var newRouteSpec = new AddressedRoutesSpecifier(sourceAddress, destAddress) {
				ClientId = GetHostId(destAddress),
				Behaviour = makeSubscriptionShadowRouteBehaviour
			};

			var result = context.RoutingServer.RecordShadowRoute(
				newRouteSpec,
				Signals.AudioDante,
				out replacedRoute
			);

			// AlreadyRouted and NotSentToClient are logged as Information because a route still
			// exists afterwards, Ok only as Verbose, and every other result as Error.
			switch (result) {
			case Result.AlreadyRouted:
				trace.TraceEvent(TraceEventType.Information,
					0,
					$"{MakeSubscriptionShadowRouteTag} Router already has route from {sourceAddress} to {destAddress}.");
				break ;
			case Result.NotSentToClient:
				trace.TraceEvent(TraceEventType.Information,
					0,
					$"{MakeSubscriptionShadowRouteTag} made equivalent Route {sourceAddress} to {destAddress} but Client could not be notified.");
				break ;
			case Result.Ok:
				trace.TraceEvent(TraceEventType.Verbose,
					0,
					$"{MakeSubscriptionShadowRouteTag} routed {sourceAddress} to {destAddress} OK.");
				break;
			default:
				trace.TraceEvent(TraceEventType.Error,
					0,
					$"{MakeSubscriptionShadowRouteTag} failed routing {sourceAddress} to {destAddress}: {result}.");
				break ;
			}

			return result;
		}


	}
}
