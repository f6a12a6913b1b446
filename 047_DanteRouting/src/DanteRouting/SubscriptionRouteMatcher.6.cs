/*
 * Brings the router's shadow routes into line with current Dante subscriptions. For each dest,
 * SubscribedAddressFinder supplies source and dest addresses. When both may be routed, a
 * subscription shadow route is recorded; when no source can be resolved, the shadow routes for
 * that client within the dest's domain are dropped. RefreshAllRoutesFromSources runs this for
 * every dest that StreamConverter.AttachDialog yields from a batch of sources, then traces a tally
 * of the results. The optional activity handler is told about replaced or removed routes.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SubscriptionRouteMatcher
    {
        private readonly IRoutingContext routingContext;
        private readonly SubscribedAddressFinder subscribedAddressFinder;
        private readonly IHandlesDanteNetworkRoutingActivity activityHandler;
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        [ImportingConstructor]
        private SubscriptionRouteMatcher(IRoutingContext routingContext
            , [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity activityHandler)
        {
            this.routingContext = routingContext;
            this.subscribedAddressFinder = SubscribedAddressFinder.Instance;
            this.activityHandler = activityHandler;
        }

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");

            Trace.TraceEvent(TraceEventType.Information, 0,
                             "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");
            // ToArray forces every dest to be processed now, whether or not Information tracing is
            // on, rather than only when the results are enumerated.
            Result[] results = StreamConverter.AttachDialog(audioSources, this.ioRegistry)
                                              .Select(UpdateRouterUsingCurrentSubscription)
                                              .ToArray();
            if (results.Length == 0)
            {
                return;
            }

            // The grouping and formatting are done only when Information tracing is enabled.
            // Example: results OK, OK, CouldNotMakeRoute yield the strings "2 result: OK" and "1
            // result: CouldNotMakeRoute", which are passed to AsString with a space.
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                string resultStr = results.GroupBy(e => e)
                                          .Select(g => string.Format("{0} result: {1}",
                                                                     g.Count(), g.Key))
                                          .AsString(false, true, " ");
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.",
                                 resultStr);
            }
        }

        public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            Address audioSourceAddress, audioDestAddr;
            Result subscribedAddressesResult = subscribedAddressFinder.GetAddressesEquivalentToSubscription(
                danteAudioDest, out audioSourceAddress, out audioDestAddr);
            switch (subscribedAddressesResult)
            {
                case Result.OK:
                    // A route that is not allowed is not treated as a failure. OK is returned so
                    // the dest counts as handled.
                    if (!this.routingContext.CanMakeRoute(audioSourceAddress, audioDestAddr))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                                         "{0} not making a new route ({1} to {2}) to match subscription.",
                                         "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                                         audioSourceAddress, audioDestAddr);
                        return Result.OK;
                    }

                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "{0} making Route ({1} to {2}) to match valid subscription.",
                                     "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                                     audioSourceAddress, audioDestAddr);
                    Route replacedRoute;
                    Result makeRouteResult = this.routingContext.MakeSubscriptionShadowRoute(
                        audioSourceAddress, audioDestAddr, out replacedRoute);
                    // The handler is called only when a route was replaced, and it receives the
                    // client id taken from the dest address's host.
                    if (replacedRoute != null && activityHandler != null)
                    {
                        HostID routeClientId = SubscriptionRoutingExtensions.GetClientId(audioDestAddr);
                        activityHandler.HandleRouteReplaced(replacedRoute, routeClientId);
                    }

                    // The result from MakeSubscriptionShadowRoute passes through unchanged, so
                    // RouteAlreadyMade and ShadowRouteRecorded reach the caller as they are.
                    return makeRouteResult;

                case Result.CouldNotMakeRoute:
                    // When the dest address is fully masked, or when PublishAssistant returns true
                    // for the dest, no routes are dropped and CouldNotMakeRoute is returned as it
                    // is.
                    if ((audioDestAddr.IsFullyMasked)
                     || (StreamConverter.PublishAssistant(danteAudioDest)))
                    {
                        return subscribedAddressesResult;
                    }

                    // A domain without the Signal layer is left untouched and reported as OK.
                    if (!this.routingContext.DomainCarriesSignals(audioDestAddr))
                    {
                        return Result.OK;
                    }

                    HostID clientId = SubscriptionRoutingExtensions.GetClientId(audioDestAddr);
                    var unmadeRouteResults
                        = this.routingContext.RoutingServer.DropAllShadowRoutesWithinDomain(
                            audioDestAddr, clientId, "UpdateRouterUsingCurrentSubscription");
                    // An empty result means nothing was dropped, so there is nothing to tell the
                    // handler.
                    if (unmadeRouteResults.Count == 0)
                    {
                        return Result.OK;
                    }

                    if (activityHandler != null)
                    {
                        activityHandler.HandleRoutesUnmade(unmadeRouteResults, clientId);
                    }

                    // Only the value of the first entry is returned, whatever the other entries
                    // hold. The handler has already received the full set.
                    return unmadeRouteResults.First().Value;

                default:
                    // UnknownDestination and any other finder result are returned without touching
                    // the router.
                    return subscribedAddressesResult;
            }
        }
    }
}
