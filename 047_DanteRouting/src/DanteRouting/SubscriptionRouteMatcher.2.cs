/*
 * Brings router shadow routes in line with the current subscriptions of Dante audio destinations.
 * RefreshAllRoutesFromSources finds the destinations subscribed to a batch of sources, updates
 * each through UpdateRouterUsingCurrentSubscription and logs a count per result. For one
 * destination the update resolves its subscription to source and destination addresses; with no
 * source and no subscription it drops the destination's shadow routes within its audio domain, and
 * with a valid pair it records a shadow route unless NetworkTracking finds none is needed. An
 * optional activity handler is told of missing subscriptions, dropped routes and new routes.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.CmdInterp.Param.Dest;
    using PRIRORA.DanteRouting;
    using PRIRORA.DanteRouting.IO;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using SolteRen.Routing;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SubscriptionRouteMatcher
    {
        #region fields

        private readonly Router router;
        private readonly IHandlesDanteNetworkRoutingActivity routingActivityHandler;
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        #endregion

        #region construction

        [ImportingConstructor]
        private SubscriptionRouteMatcher(
            Router router,
            [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity routingActivityHandler)
        {
            this.router = router;
            this.routingActivityHandler = routingActivityHandler;
        }

        #endregion

        #region properties

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        #endregion

        #region internal methods

        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

            // ToArray forces the lazy Select, so every subscribed destination is updated here,
            // before the empty check and the summary.
            var results = audioSources.GetSubscribedDests(danteIoRegistry)
                                  .Select(UpdateRouterUsingCurrentSubscription)
                                  .ToArray();

            if (results.Length == 0)
            {
                return;
            }

            // The summary is built only when Information tracing is on; for example results Ok,
            // Ok, NoSource group into "2 result: Ok" and "1 result: NoSource".
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                var summary = results.GroupBy(result => result)
                                     .Select(
                                         group => string.Format(
                                             "{0} result: {1}",
                                             group.Count(),
                                             group.Key))
                                     .AsString(false, true, " ");

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.",
                    summary);
            }
        }

        public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // The handler is told, but processing continues, because an unsubscribed destination
            // may still need its routes dropped below.
            if (!danteAudioDest.IsSubscribed())
            {
                routingActivityHandler?.HandleNoSubscription(danteAudioDest);
            }

            Address dest;
            Address source;
            var result = danteAudioDest.GetAddressesEquivalentToSubscription(Trace, out source, out dest);

            if (result != Result.Ok)
            {
                // If no source, drop any shadow routes terminating on the dest.
                if (result == Result.NoSource && !dest.IsFullyMasked && !danteAudioDest.IsSubscribed())
                {
                    if (NetworkTracking.IsAudioDomainAddress(dest) == false)
                    {
                        // A dest outside any audio domain has no shadow routes here to drop, so
                        // this counts as success.
                        return Result.Ok;
                    }

                    var hostId = NetworkTracking.GetClientId(dest);

                    var droppedRoutes = router.RoutingServer.DropAllShadowRoutesWithinDomain(
                        dest,
                        hostId,
                        "UpdateRouterUsingCurrentSubscription");

                    if (droppedRoutes.Count == 0)
                    {
                        return Result.Ok;
                    }

                    routingActivityHandler?.HandleRoutesUnmade(droppedRoutes, hostId);

                    // The first dropped entry's value becomes the overall result; the other
                    // entries' values are not inspected.
                    return droppedRoutes.First().Value;
                }

                // Any other failure, or NoSource that misses the drop conditions, is passed back
                // unchanged.
                return result;
            }

            if (!router.ShouldMakeRoute(source, dest))
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} not making a new route ({1} to {2}) to match subscription.",
                    "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                    source,
                    dest);

                // Declining to route counts as Ok, so pairs already routed or outside audio
                // domains are not tallied as failures.
                return Result.Ok;
            }

            Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} making Route ({1} to {2}) to match valid subscription.",
                "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                source,
                dest);

            Route newRoute;
            var subscriptionResult = router.MakeSubscriptionShadowRoute(source, dest, out newRoute);

            // The handler hears of a new route whenever one is returned, whatever the result, for
            // example NoRoutingClient with a recorded route.
            if ((newRoute != null) && (routingActivityHandler != null))
            {
                var newRouteHostId = NetworkTracking.GetClientId(dest);
                routingActivityHandler.HandleRouteReplaced(newRoute, newRouteHostId);
            }

            return subscriptionResult;
        }
        #endregion
    }
}
