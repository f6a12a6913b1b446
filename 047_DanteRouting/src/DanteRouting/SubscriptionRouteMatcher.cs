using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using SolteRen.Routing;


using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Examines part or all of the Dante <see cref="IDanteInputChannel">subscriptions</see> and updates the state of the <see cref="Router"/> in order to make <see cref="Route">Routes</see> to match.
    /// </summary>
    /// <remarks>
    /// When we examine subscriptions, we are doing this to establish whether Routes ought to be made in the database.  
    /// We are not <i>writing </i> subscriptions; <see cref="DanteRouting"/> is the component that is responsible for doing that.
    /// </remarks>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SubscriptionRouteMatcher
    {
        #region Constructors

        [ImportingConstructor]
        private SubscriptionRouteMatcher(Router router,
                                    [Import(AllowDefault = true)]IHandlesDanteNetworkRoutingActivity activityHandler)
        {
            this.router = router;
            this.activityHandler = activityHandler;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Make or remake a Route, for <see cref="IDanteAudioSource"/>s that are sources of each of the currently subscribed-to <see cref="IDanteAudioDest">audio destinations</see>.
        /// </summary>
        /// <param name="audioSources">Array of audio sources to refresh routes from.</param>
        /// <remarks>
        /// Checks every <see cref="IDanteAudioDest"/> that has an <see cref="IDanteRxChannel"/> currently subscribed to an <see cref="IDanteTxChannel"/> and
        /// <see cref="UpdateRouterUsingCurrentSubscription">ensures that an equivalent, updated Route exists</see>.
        /// </remarks>
        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            // A null array is rejected, but an empty one simply produces no results and no
            // summary.
            PriroraAssert.Assert(audioSources != null, "audioSources != null");
            Trace.TraceEvent(TraceEventType.Information, 0, "{0}.", "SubscriptionRouteMatcher.RefreshAllRoutesFromSources" );

            // Refresh all routes to or from dests found to be subscribing to specified audio sources.
            var results = audioSources.GetSubscribedDests(ioRegistry)
                .Select(UpdateRouterUsingCurrentSubscription).ToArray();

            if (results.Length == 0) return;

            // trace failed subscriptions
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                // Results are grouped so the log shows a count per outcome, e.g. "3 result:
                // ResultSuccess 1 result: ResultAlreadyExists".
                var summary = results.GroupBy(result => result)
                    .Select(group => String.Format("{0} result: {1}", group.Count(), group.Key))
                    .AsString(false, true, " ", null, null);
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} {1}.", 
                    "SubscriptionRouteMatcher.RefreshAllRoutesFromSources", summary);
            }
        }


        /// <summary>
        /// Examines the subscription of a single audio destination <paramref name="danteAudioDest"/>, and updates Routes in response to unintended disconnections.
        /// </summary>
        ///<param name="danteAudioDest">The channel that may or may not be subscribed to an audio source, and which might have a Route that needs updating.</param>
        /// <returns>
        /// The outcome of attempting to make a new Route or refresh an existing one.
        /// </returns>
        /// <remarks>
        /// This is mostly used to re-evaluate routing when the audio destination (managed internally by Dante) is subscribed to an Input 
        /// and an <see cref="IDanteTxChannel">audio source</see> or vice versa.  That can't be handled by the network routing change handler as it 
        /// happens in response to a local change, and is handled by an internal Dante "autoconnect" feature.
        /// </remarks>
        public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");
            // The handler is told about a missing subscription, but processing continues so stale
            // shadow routes can still be dropped below.
            if (!danteAudioDest.IsSubscribed())
            {
                activityHandler?.HandleNoSubscription(danteAudioDest);
            }

            // find logical addresses currently associated with specified  audio destination, and the audio source to which it is subscribed.

            var addressResult = danteAudioDest.GetAddressesEquivalentToSubscription
                    (Trace, out var source, out var destination);

            if (addressResult != Result.Ok)
            {
                if (addressResult == Result.UnknownSource)
                {   // then there may still be a need to make a shadow route from a device that is subscribed
                    // or to a device that is subscribing
                    if (!(destination.IsFullyMasked) && !danteAudioDest.IsSubscribed())
                    {
                        if (!ShadowRouteMaker.IsInLocalDomain(destination))
                        {   // shouldn't be able to deduce an Address and then find a subscription, yet be a switch that isn't yet in the registry
                            return Result.Ok;
                        }
                        var hostId = ShadowRouteMaker.GetHostId(destination);

                        // Dropping is scoped to the destination's domain and host, so all shadow
                        // routes that host owns there go, not just one.
                        var droppedRoutes = router.RoutingServer.DropAllShadowRoutesWithinDomain(destination, hostId,
                                                                                      "UpdateRouterUsingCurrentSubscription");
                        if (droppedRoutes.Count == 0) return Result.Ok;
                        activityHandler?.HandleRoutesUnmade(droppedRoutes, hostId);
                        // The result of the first dropped route is reported as the overall
                        // outcome.
                        return droppedRoutes.First().Value;
                    }
                }
                return addressResult;
            }

            // determine whether Routes should be made between the source and destination currently associated with the subscribed device.
            if (!ShadowRouteMaker.ShouldRoute(router, source, destination))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} not making a new route ({1} to {2}) to match subscription.",
                    "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", source, destination);
                return Result.Ok;
            }

            // make a Route (possibly the same one that already existed)
            Trace.TraceEvent(TraceEventType.Verbose, 0,
                "{0} making Route ({1} to {2}) to match valid subscription.",
                "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", source, destination);
            var result = ShadowRouteMaker.MakeSubscriptionShadowRoute(router, source, destination, out var replacedRoute);

            // inform client application of any Routes that were replaced in the process
            if (replacedRoute != null && activityHandler != null)
            {
                var clientId = ShadowRouteMaker.GetHostId(destination);
                activityHandler.HandleRouteReplaced(replacedRoute, clientId);
            }
            return result;
        }

        #endregion
        #region Fields

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        private readonly Router router;
        private readonly IHandlesDanteNetworkRoutingActivity activityHandler;
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        #endregion
    }
}
