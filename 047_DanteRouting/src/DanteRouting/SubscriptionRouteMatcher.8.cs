using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Maintains routes to match the subscriptions of Dante audio dests.
    /// The IP layer routes are based on the presence of Dante audio sources and presence of Dante
    /// audio terminal subscriptions.
    /// </summary>    
    [Export]
    // ReSharper disable once ClassNeverInstantiated.Local
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Local
    internal sealed class SubscriptionRouteMatcher
    {
        /// <summary>
        /// A valid <see cref="IRoutingContext"/> to manipulate Router routes.
        /// </summary>
        private readonly IRoutingContext routingContext;

        /// <summary>
        /// Instance of the subscription-fetcher.
        /// </summary>
        private readonly SubscribedAddressFinder addressFinder;

        /// <summary>
        /// Optional handler to tell about routes made or removed.
        /// </summary>
        private readonly IHandlesDanteNetworkRoutingActivity routingActivityHandler;

        /// <summary>
        /// Registry of top-level objects.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        /// <summary>
        /// Singleton allows this to hold records about routes it's added.
        /// </summary>
        /// <param name="routingContext">Routing context to use to change/set/manipulate the router.</param>
        /// <param name="routingActivityHandler">
        /// The network observer, which we can tell when we make or remove routes.
        /// </param>
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private SubscriptionRouteMatcher(IRoutingContext routingContext,
            [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity routingActivityHandler)
        {
            this.routingContext = routingContext;
            addressFinder = SubscribedAddressFinder.Instance;
            this.routingActivityHandler = routingActivityHandler;
        }

        /// <summary>
        /// Trace source for this instance of this class.
        /// </summary>
        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// Checks over the <see cref="IDanteAudioDest"/>-s related to the specified sources for their
        /// subscription and ensures that the <see cref="Route"/>-s match them.
        /// </summary>
        /// <param name="audioSources">The sources to use to build IP routes.</param>
        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");
            Trace.TraceEvent(TraceEventType.Information, 0,
                "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");
            // ToArray forces every update to run here, exactly once, before the results are
            // counted; an empty set of dests returns quietly.
            var enumerable = SymbolCollection.DeployControl(audioSources, ioRegistry)
                .Select(UpdateRoutesToMatchSubscription).ToArray();
            if (enumerable.Length == 0) return;
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                // Results are summarised per distinct value, for example "3 result: OK 1 result:
                // NoMatch", and built only when Information tracing is on.
                var results =
                    enumerable.GroupBy(r => r)
                        .Select(
                            g => string.Format("{0} result: {1}", g.Count(), g.Key))
                        .AsString(false, true, " ");
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.", results);
            }
        }
        
        /// <summary>
        /// Synchronize the routes with the constraints imposed by the subscription.
        /// Makes a shadow route for a valid subscription, or drops shadow routes
        /// to the dest when it has no subscription source.
        /// </summary>
        /// <param name="danteAudioDest"><see cref="IDanteAudioDest"/> to update routes for
        ///     to match with subscription status.</param>
        /// <returns>The Result of the operation.</returns>
        public Result UpdateRoutesToMatchSubscription(IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");
            Address subscriptionSourceAddress;
            Address subscriptionDestAddress;
            
            var addresses = addressFinder.GetAddressesEquivalentToSubscription(
                danteAudioDest, out subscriptionSourceAddress, out subscriptionDestAddress);
            switch (addresses)
            {
                case Result.OK:
                    // Declining to route is reported as OK, so it never counts as a failure in the
                    // summary.
                    if (!routingContext.CanRouteSubscription(subscriptionSourceAddress, subscriptionDestAddress))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} not making a new route ({1} to {2}) to match subscription.",
                            "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", subscriptionSourceAddress, subscriptionDestAddress);
                        return Result.OK;
                    }

                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} making Route ({1} to {2}) to match valid subscription.",
                        "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", subscriptionSourceAddress, subscriptionDestAddress);
                    Route newRoute;
                    var result = routingContext.MakeSubscriptionShadowRoute(subscriptionSourceAddress, subscriptionDestAddress, out newRoute);

                    // The handler import is optional, so it may be null; it is told only when a
                    // route object was actually recorded, whatever the result code.
                    if (newRoute != null && routingActivityHandler != null)
                    {
                        var clientId = SubscriptionRouteMatcherHelpers.GetHostId(subscriptionDestAddress);
                        routingActivityHandler.HandleRouteReplaced(newRoute, clientId);
                    }
                    return result;
                case Result.NoMatch:
                    // A masked dest address means the dest itself had no domain, so there is
                    // nothing to clear.
                    if (!subscriptionDestAddress.IsFullyMasked
                        && !SymbolCollection.ClearServer(danteAudioDest))
                    {
                        // try to get rid of existing routes.
                        if (!routingContext.IsRoutingTarget(subscriptionDestAddress))
                        {
                            // A dest that is not a device-layer target has no shadow routes of
                            // ours to drop.
                            return Result.OK;
                        }
                        var hostID = SubscriptionRouteMatcherHelpers.GetHostId(subscriptionDestAddress);
                        var handlesRoutes =
                            routingContext.RoutingServer.DropAllShadowRoutesWithinDomain(
                                subscriptionDestAddress, hostID, "UpdateRouterUsingCurrentSubscription");
                        // Nothing dropped counts as OK, and the handler is not called.
                        if (handlesRoutes.Count == 0)
                        {
                            return Result.OK;
                        }
                        routingActivityHandler?.HandleRoutesUnmade(handlesRoutes, hostID);
                        // The first dropped route's result stands for the whole drop.
                        return handlesRoutes.First().Value;
                    }
                    // The NoMatch reason is passed through when no drop was attempted.
                    return addresses;
                default:
                    return addresses;
            }
        }
    }
}
