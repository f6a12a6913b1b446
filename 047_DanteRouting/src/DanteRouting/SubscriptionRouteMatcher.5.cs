/*
 * Keeps the router's shadow routes in line with the Dante subscriptions of local dests.
 * RefreshAllRoutesFromSources takes a batch of sources, gets dests from
 * VectorFactoryMethodTree.SelectDockingPane, and runs UpdateRouterUsingCurrentSubscription on
 * each. That method asks SubscribedAddressFinder for the source and dest addresses of the dest's
 * subscription. It then either records a shadow route through SubscriptionShadowRoutes or drops
 * the shadow routes within the dest's domain. Making and dropping both use the dest address's host
 * id as client id, and the optional activity handler is told of each replaced or dropped route.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Exported Part responsible for ensuring Dante Local Host Tx channels have Routes requested that match current
    /// subscriptions held by local Host server consumer audio targets (Rx channels).
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class SubscriptionRouteMatcher
    {
        /// <summary>
        /// Supplies the routing server and the network domains used by every check, record and drop
        /// below.
        /// </summary>
        private readonly IRoutingContext routingContext;
        private readonly SubscribedAddressFinder subscribedAddressFinder;
        /// <summary>
        /// Imported with AllowDefault, so it may be null; both uses below allow for that.
        /// </summary>
        private readonly IHandlesDanteNetworkRoutingActivity routingActivityHandler;

        private readonly DanteIoRegistry danteIo =
            DanteIoRegistry.Instance;

        /// <summary>
        /// Stops external instantiation.
        /// </summary>
        [ImportingConstructor]
        private SubscriptionRouteMatcher(
            IRoutingContext routingContext,
            [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity routingActivityHandler)
        {
            this.routingContext = routingContext;
            // Taken from the shared singleton rather than imported through the constructor.
            this.subscribedAddressFinder = SubscribedAddressFinder.Instance;
            this.routingActivityHandler = routingActivityHandler;
        }

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Tries to locate subscriptions of all our dests to sources and where no such routes already exist,
        /// force the router to make them.
        /// </summary>
        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");
            
            Trace.TraceEvent(TraceEventType.Information, 0,
                $"{nameof(SubscriptionRouteMatcher)}.{nameof(RefreshAllRoutesFromSources)}.");
            // ToArray runs every dest update once, right here; the results are then only counted
            // and, when tracing allows, grouped.
            var results = VectorFactoryMethodTree
                .SelectDockingPane(audioSources, this.danteIo)
                .Select(UpdateRouterUsingCurrentSubscription).ToArray();
            if (results.Length == 0)
            {
                // No routes to make/unmake.
                return;
            }

            // Checked first so the grouped summary string is only built when Information tracing
            // is on.
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                // Counts each distinct result; for example NoChange, NoChange, Missing gives one
                // entry counting 2 for NoChange and one counting 1 for Missing.
                var resultsString = results.GroupBy(result => result).Select(
                    group =>
                        $"{group.Count()} result: {group.Key}").AsString(false, true, " ");
                Trace.TraceEvent(TraceEventType.Information, 0,
                    $"{nameof(SubscriptionRouteMatcher)}.{nameof(RefreshAllRoutesFromSources)} {resultsString}.");
            }
        }

        /// <summary>
        /// Updates Router to reflect subscription as necessary or nothing.
        /// </summary>
        public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // NoChange here means both addresses were resolved; Missing means the dest has a
            // domain but its subscribed source, or that source's domain, was not found;
            // FromArgument leaves destAddress fully masked.
            var result = subscribedAddressFinder.GetAddressesEquivalentToSubscription(danteAudioDest,
                out var sourceAddress, out var destAddress);
            if (result == Result.NoChange)
            {
                // Skips when either address is outside a Signal-layer domain or PublishLine is
                // true for the pair.
                if (!SubscriptionShadowRoutes.ShouldMakeRoute(routingContext, sourceAddress, destAddress))
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"{nameof(SubscriptionRouteMatcher)}.{nameof(UpdateRouterUsingCurrentSubscription)}: not making a new route ({sourceAddress} to {destAddress}) to match subscription.");
                    return Result.NoChange;
                }

                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"{nameof(SubscriptionRouteMatcher)}.{nameof(UpdateRouterUsingCurrentSubscription)}: making Route ({sourceAddress} to {destAddress}) to match valid subscription.");
                var makeResult = SubscriptionShadowRoutes.MakeSubscriptionShadowRoute(routingContext, sourceAddress,
                    destAddress, out var replacedRoute);
                // A replaced route is reported only when the optional handler is present; the make
                // result is returned either way.
                if (!(replacedRoute is null) && routingActivityHandler != null)
                {
                    var clientId = SubscriptionShadowRoutes.GetClientId(destAddress);
                    routingActivityHandler.HandleRouteReplaced(replacedRoute, clientId);
                }

                return makeResult;
            }

            // Drop branch: taken only when the dest domain is known, no source address was
            // resolved, and RebuildServer is false for the dest.
            if (result == Result.Missing && !destAddress.IsFullyMasked &&
                !VectorFactoryMethodTree.RebuildServer(danteAudioDest))
            {
                // Dest domains without the Signal layer are left untouched.
                if (!SubscriptionShadowRoutes.IsSignalDomain(routingContext, destAddress))
                {
                    return Result.NoChange;
                }

                var clientId = SubscriptionShadowRoutes.GetClientId(destAddress);
                // Drops under the same client id that MakeSubscriptionShadowRoute records with, so
                // routes made for this dest's host are the ones affected.
                var routerResults = routingContext.RoutingServer.DropAllShadowRoutesWithinDomain(
                    destAddress, clientId, "UpdateRouterUsingCurrentSubscription");
                if (routerResults.Count == 0)
                {
                    return Result.NoChange;
                }

                routingActivityHandler?.HandleRoutesUnmade(routerResults, clientId);
                // The first entry's result stands for the whole drop, while the handler receives
                // the full set.
                return routerResults.First().Value;
            }

            // Any other result, such as FromArgument, is passed back without touching the router.
            return result;
        }
    }

    internal static class SubscriptionShadowRoutes
    {
        private const string MakeRouteLogPrefix = "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:";

        /// <summary>
        /// One behaviour shared by every shadow route recorded here, with no retry on failure.
        /// </summary>
        private static readonly RoutingBehaviour shadowRouteBehaviour =
            new RoutingBehaviour(FailurePolicy.NoRetry, true, false);

        /// <summary>
        /// The source check runs before the dest check, and PublishLine is only consulted when both
        /// addresses lie in Signal-layer domains.
        /// </summary>
        public static bool ShouldMakeRoute(this IRoutingContext routingContext,
            Address sourceAddress, Address destAddress)
        {
            if (!IsSignalDomain(routingContext, sourceAddress))
            {
                return false;
            }

            if (!IsSignalDomain(routingContext, destAddress))
            {
                return false;
            }

            if (VectorFactoryMethodTree.PublishLine(routingContext, sourceAddress, destAddress))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// An address with no known domain counts as not Signal.
        /// </summary>
        public static bool IsSignalDomain(this IRoutingContext routingContext, Address address)
        {
            if (routingContext.NetManager.Domains.GetDomain(address) is Domain domain)
            {
                return domain.Layers.HasBitFlag(Layers.Signal);
            }
            return false;
        }

        /// <summary>
        /// Callers pass the dest address, so the client id is the dest's host id.
        /// </summary>
        public static HostID GetClientId(Address address) => address.HostID;

        public static Result MakeSubscriptionShadowRoute(this IRoutingContext routingContext,
            Address sourceAddress,
            Address destAddress, out Route route)
        {
            var trace = DanteRoutingTraceSource.Trace;
            var hostId = GetClientId(destAddress);
            var routeSpecifier = new AddressedRoutesSpecifier(sourceAddress, destAddress)
            {
                ClientId = hostId,
                Behaviour = SubscriptionShadowRoutes.shadowRouteBehaviour
            };
            // The route out-parameter comes straight from RecordShadowRoute;
            // UpdateRouterUsingCurrentSubscription treats a non-null value as a replaced route.
            var result = routingContext.RoutingServer.RecordShadowRoute(routeSpecifier,
                Signals.Signal, out route);
            // Only the trace level and wording depend on the result, which is returned unchanged;
            // by the log text, NoOperationArgument means the route already existed, Success means
            // made without client notice, NoChange means routed OK, and anything else is an error.
            switch (result)
            {
            case Result.NoOperationArgument:
                trace.TraceEvent(TraceEventType.Information, 0,
                    $"{MakeRouteLogPrefix} Router already has route from {sourceAddress} to {destAddress}.");
                break;
            case Result.Success:
                trace.TraceEvent(TraceEventType.Information, 0,
                    $"{MakeRouteLogPrefix} made equivalent Route {sourceAddress} to {destAddress} but Client could not be notified.");
                break;
            default:
                if (result == Result.NoChange)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"{MakeRouteLogPrefix} routed {sourceAddress} to {destAddress} OK.");
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        $"{MakeRouteLogPrefix} failed routing {sourceAddress} to {destAddress}: {result}.");
                }

                break;
            }

            return result;
        }
    }
}
