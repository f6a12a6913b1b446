/*
 * Decides whether the local host's dual-domain routes can be made and reports the outcome on the
 * status bar. HandlePrepare clears the recorded results. IsRouteInhibited records one result for
 * each local dual-domain route it evaluates, and it blocks a route when the bandwidth headroom in
 * that route's direction is zero. HandleInhibitedRoute warns about each blocked route.
 * HandleCleanup sums up using the recorded results and the last direction seen.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsRouting))]
    internal sealed class TreeNodeLayoutActivityService : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;
        private readonly HostID localHostId;
        /// <summary>
        /// Holds one entry per evaluated route, true when the route was blocked. The list keeps
        /// growing until HandlePrepare clears it.
        /// </summary>
        private readonly List<bool> inhibitionResults = new List<bool>();
        private SignalFlows lastSignalFlow;

        [ImportingConstructor]
        private TreeNodeLayoutActivityService(AggregatedDualDomainRoutesReporter routesReporter, AggregatedProjectedResourcesUsageReporter resourcesUsageReporter, IProvidesLocalHost localHostProvider)
        {
            this.routesReporter = routesReporter;
            this.resourcesUsageReporter = resourcesUsageReporter;
            localHostId = localHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            inhibitionResults.Clear();
        }

        public bool IsRouteInhibited(Route route)
        {
            // Routes requested by other hosts, routes that aren't dual-domain for this host and
            // routes with no flow relative to it are never blocked. None of them leaves a result.
            if (!route.ClientID.Equals(localHostId))
                return false;

            if (!route.IsDualDomain(localHostId))
                return false;

            var resourcesUsage = resourcesUsageReporter.Usage;
            var flowWithRespectToHost = route.GetSignalFlowWithRespectToHost(localHostId);
            if (flowWithRespectToHost ==  SignalFlows.None)
                return false;

            // Kept for the summary message, so it reflects the last route that got this far, even
            // one whose source was already routed.
            lastSignalFlow = flowWithRespectToHost;

            // A source that is already routed is recorded as made without checking headroom.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                inhibitionResults.Add(false);
                return false;
            }

            var bandwidthUsage = resourcesUsage.BandwidthUsageByDanteDirection[flowWithRespectToHost];
            var routeInhibited = bandwidthUsage.Headroom == 0;
            inhibitionResults.Add(routeInhibited);
            return routeInhibited;
        }

        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
            // Both names get all three cleanup options, so "Ch.1 (Compensated) M" is shown as "Ch
            // 1 (Comp)".
            var source = route.Source.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.Bracket).BuildMemory(GetNameCleanup());
            var destination = route.Destination.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.Bracket).BuildMemory(GetNameCleanup());

            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format(@"Route not made: {0} to {1}.", source, destination), MsgAssignerArgs.StatusMessageDuration.Long));
        }

        public void HandleCleanup()
        {
            // Nothing is reported when no route was evaluated. Results of false, true, false give
            // the "some routes" warning, and all true gives the "no routes" warning.
            if (!inhibitionResults.Any())
                return;

            if (inhibitionResults.All(inhibited => !inhibited))
                StatusBar.SendMessage(new StatusMsgEventArgs(@"All Dante dual-domain routes have been made.", MsgAssignerArgs.StatusMessageDuration.Long));
            else if (inhibitionResults.All(inhibited => inhibited))
                StatusBar.SendMessage(new WarningMsgEventArgs(string.Format(@"No routes have been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.BuildMemory()), MsgAssignerArgs.StatusMessageDuration.Forever));
            else
                StatusBar.SendMessage(new WarningMsgEventArgs(string.Format(@"Some routes have not been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.BuildMemory()), MsgAssignerArgs.StatusMessageDuration.Forever));
        }

        private static VectorTableActivityService GetNameCleanup()
        {
            return VectorTableActivityService.containerInstance | VectorTableActivityService.logCount | VectorTableActivityService.versionAvailable;
        }
    }
}
