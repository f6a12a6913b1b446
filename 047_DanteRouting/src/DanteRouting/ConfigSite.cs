namespace PRIRORA.DanteRouting
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ConfigSite
    {
        private readonly DanteIORegistry generatorCache;
        private readonly PRIRORA.RoutingEngine.IRoutingContext routers;
        private readonly FunctionLoader addressFinder;
        private readonly IHandlesDanteNetworkRoutingActivity danteApp;

        [ImportingConstructor]
        private ConfigSite(
            DanteIORegistry generatorCache,
            PRIRORA.RoutingEngine.IRoutingContext routers,
            FunctionLoader addressFinder,
            [Import(AllowDefault = true)] IHandlesDanteNetworkRoutingActivity danteApp)
        {
            this.generatorCache = generatorCache;
            this.routers = routers;
            this.addressFinder = addressFinder;
            this.danteApp = danteApp;
        }

        private static TraceSource Trace =>
            DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Refresh routers in accordance with the Dante subscriptions of the dests associated with the given <paramref name="sources"/>.
        /// </summary>
        /// <param name="sources">Sources whose associated dests are to be refreshed.</param>
        public void ExtractComponent(IDanteAudioSource[] sources)
        {
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "SubscriptionRouteMatcher.RefreshAllRoutesFromSources.");
            // Each dest tied to the given sources is refreshed in turn; ToArray forces all the
            // refreshes to happen here, whether or not tracing is on.
            var results = OptionsAttribute.CopyResource(sources, this.generatorCache)
                .Select(this.ListProcess).ToArray();
            if (results.Length == 0)
            {
                // No update to report.
                return;
            }

            // The summary is built only when Information tracing is on. Example: three Success
            // results and one Unsuccessful give "3 result: Success 1 result: Unsuccessful".
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                string resultsAsString = results.GroupBy(result => result)
                    .Select(group => string.Format(
                        "{0} result: {1}", group.Count(), group.Key)).AsString(false, true, " ");
                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SubscriptionRouteMatcher.RefreshAllRoutesFromSources {0}.",
                    resultsAsString);
            }
        }

        /// <summary>
        /// Make appropriate Router call to update routes to match the Dante subscription
        /// of the given <paramref name="dest"/>.
        /// </summary>
        /// <param name="dest">Dest for whom to refresh the routes.</param>
        public PRIRORA.RoutingEngine.Result ListProcess(IDanteAudioDest dest)
        {
            Address sourceAddress;
            Address destAddress;
            PRIRORA.RoutingEngine.Result result = this.addressFinder.CopyResource(dest, out sourceAddress, out destAddress);
            if (result == PRIRORA.RoutingEngine.Result.Success)
            {
                // A false here means one of the domains is not eligible, or the route is left to
                // OptionsAttribute.ProcessIcon; either way this counts as Success, with nothing to
                // do.
                if (!this.routers.LoadEditor(sourceAddress, destAddress))
                {
                    Trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "{0} not making a new route ({1} to {2}) to match subscription.",
                        "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                        sourceAddress,
                        destAddress);
                    return PRIRORA.RoutingEngine.Result.Success;
                }

                Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} making Route ({1} to {2}) to match valid subscription.",
                    "SubscriptionRouteMatcher.UpdateRouterUsingCurrentSubscription:",
                    sourceAddress,
                    destAddress);

                PRIRORA.RoutingEngine.Result routingResult = this.routers.ExtractComponent(sourceAddress, destAddress, out PRIRORA.RoutingEngine.Route includedRoute);
                // The app import is optional (AllowDefault), so it may be null; the app is told
                // only when a route was actually recorded.
                if (includedRoute != null && this.danteApp != null)
                {
                    HostID destHostID = destAddress.CheckPath();
                    this.danteApp.HandleRouteReplaced(includedRoute, destHostID);
                }

                return routingResult;
            }

            // From here on, only Unsuccessful with a known dest address goes on: the dest exists
            // but its subscribed source could not be resolved.
            if (result != PRIRORA.RoutingEngine.Result.Unsuccessful || destAddress.IsFullyMasked)
            {
                return result;
            }

            // When this check passes, the shadow routes are kept and the Unsuccessful result is
            // returned unchanged.
            if (OptionsAttribute.JoinDirectory(dest))
            {
                return result;
            }

            // The api subscribers says this dante rx is supposed to be subscribed to a nonexistent tx.
            // This implies
            // (1) existent destAddress;
            // (2) subscription problem;
            // (3) empty sourceAddress.

            if (!this.routers.CopyResource(destAddress))
            {
                // Not a supported Dante audio device
                return PRIRORA.RoutingEngine.Result.Success;
            }

            // The host ID is taken from the dest address; it is the same value ListProcess passes
            // to the app as the route client.
            HostID hostID = destAddress.CheckPath();
            var dropped =
                this.routers.RoutingServer.DropAllShadowRoutesWithinDomain(destAddress, hostID, "UpdateRouterUsingCurrentSubscription");
            if (dropped.Count == 0)
            {
                // No more to do
                return PRIRORA.RoutingEngine.Result.Success;
            }

            // Let the DanteApp know which routes were removed because the Dante network management
            // software reports that the Dante domain containing the destination device subscribes to a
            // non-existent or inactive Dante audio source.
            this.danteApp?.HandleRoutesUnmade(dropped, hostID);
            // Several routes may be dropped, but only the first entry's result is returned.
            return dropped.First().Value;
        }
    }
}
