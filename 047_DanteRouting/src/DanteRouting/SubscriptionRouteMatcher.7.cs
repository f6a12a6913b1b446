/*
 * Brings the router's shadow routes into line with the subscriptions that Dante dests currently
 * have. Given a batch of sources, it gets the affected dests through BitmapDesigner.InsertXmlFile
 * and updates each one. For each dest, SubscribedAddressFinder supplies the source and dest
 * addresses. A full match records a subscription shadow route, while a dest whose source can't be
 * found may have its shadow routes dropped instead. An optional activity handler is told about
 * replaced or dropped routes.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using RoutingResult = PRIRORA.RoutingEngine.Result;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   Applies signal routes to Dante network destinations so that the Dante network can update IO subscriptions accordingly.
    ///   Handles dynamically discovered Dante audio sources.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SubscriptionRouteMatcher {
        private readonly PRIRORA.DanteRouting.DanteIoRegistry ioRegistry = PRIRORA.DanteRouting.DanteIoRegistry.Instance;
        private readonly IRoutingContext routingContext;
        private readonly SubscribedAddressFinder addressFinder;
        /// <summary>
        /// May be null because the import allows a default value; every use checks for null first.
        /// </summary>
        private readonly IHandlesDanteNetworkRoutingActivity activityHandler;

        [ImportingConstructor]
        private SubscriptionRouteMatcher(IRoutingContext routingContext,
                                       [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity
                                           activityHandler) {
            this.routingContext = routingContext;
            addressFinder = SubscribedAddressFinder.Instance;
            this.activityHandler = activityHandler;
        }

        private static TraceSource Trace {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        ///   Updates the routes of the Dante audio dests associated with the given sources.
        /// </summary>
        /// <param name="audioSources"> the sources. </param>
        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources) {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");

            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

            // ToArray forces every dest to be updated here, before the trace checks below and
            // whether or not tracing is on.
            RoutingResult[] results =
                BitmapDesigner.InsertXmlFile(audioSources, this.ioRegistry).Select(UpdateRouterUsingCurrentSubscription).ToArray();
            if (results.Length == 0) {
                return;
            }

            // Skips building the summary when Information tracing is off, because the summary is
            // used only in the trace line.
            if (!Trace.Switch.ShouldTrace(TraceEventType.Information)) {
                return;
            }

            // Groups equal results and counts each group, giving parts such as "2 result:
            // FinishedOk" that AsString then combines.
            var summary = results.GroupBy(result => result).Select(
                group => string.Format("{0} result: {1}",
                    group.Count(), group.Key)).AsString(false, true, " ");

            Trace.TraceEvent(TraceEventType.Information, 0,
                "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.", summary);
        }

        /// <summary>
        /// Returns FinishedOk for the cases it deliberately leaves alone, so a FinishedOk result
        /// does not mean a route was made.
        /// </summary>
        public RoutingResult UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest) {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            Address sourceAddress, destAddress;
            RoutingResult result = this.addressFinder.GetAddressesEquivalentToSubscription(danteAudioDest, out sourceAddress, out destAddress);

            if (result != RoutingResult.FinishedOk) {
                // Takes the drop path only when the source side failed, the dest address was
                // found, and BitmapDesigner.ExtractControl is false for the dest. A missing dest
                // domain leaves destAddress masked, so that case falls through and returns the
                // result unchanged.
                if (result == RoutingResult.FailedByDanteDotRouting && !destAddress.IsFullyMasked &&
                    !BitmapDesigner.ExtractControl(danteAudioDest)) {
                    // Likely to be static subscription.

                    if (!this.routingContext.IsRoutingAddress(destAddress)) {
                        return RoutingResult.FinishedOk;
                    }

                    // The dest address's host id chooses which shadow routes in the domain are
                    // dropped, and it is passed along with them to the handler.
                    HostID hostId = SubscriptionTracking.GetHostId(destAddress);

                    var droppedRoutes =
                        this.routingContext.RoutingServer.DropAllShadowRoutesWithinDomain(destAddress, hostId,
                            "UpdateRouterUsingCurrentSubscription");

                    if (droppedRoutes.Count == 0) {
                        return RoutingResult.FinishedOk;
                    }

                    activityHandler?.HandleRoutesUnmade(droppedRoutes, hostId);

                    // Only the first dropped route's value is returned, even when several routes
                    // were dropped.
                    return droppedRoutes.First().Value;
                }
                return result;
            }

            // Declining to make a route is not treated as a failure, so this path returns
            // FinishedOk.
            if (!this.routingContext.CanMakeSubscriptionRoute(sourceAddress, destAddress)) {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} not making a new route ({1} to {2}) to match subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                    sourceAddress, destAddress);
                return RoutingResult.FinishedOk;
            }

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                "{0} making Route ({1} to {2}) to match valid subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                sourceAddress, destAddress);

            Route replacedRoute;
            // The routing server may report a route that this one displaced. The handler is told
            // about it together with the dest's host id, but the value returned is the result of
            // recording the new route.
            RoutingResult routeResult = this.routingContext.MakeSubscriptionShadowRoute(sourceAddress, destAddress, out replacedRoute);

            if (replacedRoute != null && activityHandler != null) {
                HostID clientId = SubscriptionTracking.GetHostId(destAddress);
                activityHandler.HandleRouteReplaced(replacedRoute, clientId);
            }

            return routeResult;
        }
    }
}
