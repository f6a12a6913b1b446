/*
 * Brings the router's routes in line with the subscriptions that Dante dests currently hold.
 * RefreshAllRoutesFromSources takes the dests that UncheckStream returns for a batch of sources,
 * runs UpdateRouterUsingCurrentSubscription on each one, and traces a count of each result. For
 * one dest, DisconnectPage yields a result, a subscribed address and a local source address.
 * SUCCESS_QUEUED may lead to a new route, and INVALID may lead to shadow routes being dropped.
 * Either outcome is reported to the optional activity handler.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal sealed class SubscriptionRouteMatcher
    {
        private readonly Router router;
        /// <summary>
        /// The import allows a default, so this can be null, and every use checks it first.
        /// </summary>
        private readonly IHandlesDanteNetworkRoutingActivity activityHandler;
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        /// <summary>
        /// The constructor is private, so instances come only from MEF composition, which shares
        /// one of them.
        /// </summary>
        [ImportingConstructor]
        private SubscriptionRouteMatcher(Router router, [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity activityHandler)
        {
            this.router = router;
            this.activityHandler = activityHandler;
        }

        private static TraceSource Tracer
        {
            get { return DanteRoutingTraceSource.Trace; }
        }
        
        public void RefreshAllRoutesFromSources(IDanteAudioSource[] audioSources)
        {
            PriroraAssert.Assert(audioSources != null, "audioSources != null");

            Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");

            // ToArray runs the update for every dest right away. The resulting array is then only
            // used for the summary trace.
            Result[] array = OutlineProviderEditorSerializer.UncheckStream(audioSources, this.ioRegistry).Select(new System.Func<IDanteAudioDest,Result>(this.UpdateRouterUsingCurrentSubscription)).ToArray();
            if (array.Length == 0)
            {
                // No dests are associated with sources
                return;
            }

            if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                // Equal results are grouped and counted. For example, two SUCCESS_QUEUED and one
                // INVALID give "2 result: SUCCESS_QUEUED" and "1 result: INVALID", which AsString
                // joins.
                string str = array.GroupBy(x => x).Select<System.Linq.IGrouping<Result, Result>,string>(x => string.Format("{0} result: {1}", x.Count(), x.Key)).AsString<string>(false, true, " ");
                Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.", new object[] { str });
            }
        }
        
        public Result UpdateRouterUsingCurrentSubscription(IDanteAudioDest danteAudioDest)
        {
            Address address;
            Result result;
            Address localSourceAddress;

            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // The address and localSourceAddress outputs are used on both branches below.
            result = OutlineProviderEditorSerializer.DisconnectPage(danteAudioDest, Tracer, out address, out localSourceAddress);
            if (result != Result.SUCCESS_QUEUED)
            {
                // Any result other than INVALID is returned unchanged. INVALID is also returned
                // unchanged when the local address is fully masked or ReplaceBuilder is true. Only
                // the remaining INVALID cases go on to drop shadow routes.
                if (result != Result.INVALID || localSourceAddress.IsFullyMasked || OutlineProviderEditorSerializer.ReplaceBuilder(danteAudioDest))
                {
                    return result;
                }

                // When this check fails, nothing is dropped and the call still reports
                // SUCCESS_QUEUED.
                if (!QueueConverterEditorSerializer.UncheckStream(localSourceAddress))
                {
                    return Result.SUCCESS_QUEUED;
                }

                HostID hostId = QueueConverterEditorSerializer.LoadMenu(localSourceAddress);

                // Shadow routes are dropped for the local source address within its host's domain.
                var routes = router.RoutingServer.DropAllShadowRoutesWithinDomain(localSourceAddress, hostId, "UpdateRouterUsingCurrentSubscription");
                if (routes.Count == 0)
                {
                    return Result.SUCCESS_QUEUED;
                }

                activityHandler?.HandleRoutesUnmade(routes, hostId);

                // When several routes are dropped, only the value of the first entry is returned.
                // The handler still receives the whole collection.
                return routes.First().Value;
            }

            var danteAudioDestLocalSourceAddress = QueueConverterEditorSerializer.PublishSelection(this.router, address, localSourceAddress);
            // Declining to make a route counts as SUCCESS_QUEUED, not as a failure.
            if (!danteAudioDestLocalSourceAddress)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} not making a new route ({1} to {2}) to match subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", address, localSourceAddress);
                return Result.SUCCESS_QUEUED;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} making Route ({1} to {2}) to match valid subscription.", "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:", address, localSourceAddress);

            Route route;
            // The result from GenerateAssembly is returned whether or not a route came back. The
            // handler is told only when a route exists.
            result = QueueConverterEditorSerializer.GenerateAssembly(this.router, address, localSourceAddress, out route);

            if (route != null && activityHandler != null)
            {
                HostID sourceHostId = QueueConverterEditorSerializer.LoadMenu(localSourceAddress);
                activityHandler.HandleRouteReplaced(route, sourceHostId);
            }

            return result;
        }
    }
}
