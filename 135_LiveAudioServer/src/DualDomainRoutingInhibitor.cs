/*
 * Decides, route by route, whether a dual-domain route requested by this host should be blocked
 * because Dante bandwidth has no headroom left, and reports the results on the status bar.
 * HandlePrepare clears the per-pass results, IsRouteInhibited records one outcome for each route
 * it actually decides, and HandleCleanup posts a single summary built from the outcomes recorded
 * since the last clear. The class is exported as a shared part, so one instance and its state
 * serve all passes. HandleInhibitedRoute warns separately about each blocked route.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof (IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DualDomainRoutingInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;
        private readonly HostID localHostId;
        /// <summary>
        /// One entry per decided route, true when it was blocked. Routes from other clients, routes
        /// that are not dual-domain and routes with no signal-flow data are not recorded.
        /// </summary>
        private readonly List<bool> inhibitions = new List<bool>();
        /// <summary>
        /// Flow of the most recently decided route. The summary wording uses only this value, even
        /// if earlier routes in the pass had the other flow.
        /// </summary>
        private SignalFlows lastSignalFlow;

        [ImportingConstructor]
        private DualDomainRoutingInhibitor(AggregatedDualDomainRoutesReporter routesReporter,
            AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
        {
            this.routesReporter = routesReporter;
            this.resourcesUsageReporter = resourcesUsageReporter;
            // Read once at construction and compared against every route's client id afterwards.
            localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            inhibitions.Clear();
        }

        public bool IsRouteInhibited(Route route)
        {
            if (!route.ClientID.Equals(localHostId))
            {
                return false;
            }
            if (!route.IsDualDomain(localHostId))
            {
                return false;
            }
            ResourcesUsage usage = resourcesUsageReporter.Usage;
            SignalFlows signalFlow = route.GetSignalFlowWithRespectToHost(localHostId);
            if (signalFlow == SignalFlows.NoData)
            {
                return false;
            }
            // Stored before the already-routed check, so routes that are let through also update
            // the flow that the summary describes.
            lastSignalFlow = signalFlow;
            // A source that is already routed needs no further dual-domain bandwidth, so the route
            // counts as made.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                inhibitions.Add(false);
                return false;
            }
            BandwidthUsage bandwidthUsage = usage.BandwidthUsageByDanteDirection[signalFlow];
            // A route is blocked only when headroom is exactly zero. A headroom of 1 lets the
            // route through whatever its own needs are.
            var inhibited = bandwidthUsage.Headroom == 0;
            inhibitions.Add(inhibited);
            return inhibited;
        }

        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
            // Both endpoint names are shortened with the same options before they go into the
            // warning text.
            string source = route.Source.Address.ToDecoratedString(routingContext.NetManager).ApplyNameOptions(GetNameOptions());
            string destination = route.Destination.Address.ToDecoratedString(routingContext.NetManager).ApplyNameOptions(GetNameOptions());
            StatusBar.SendMessage(new WarningMsgEventArgs("Route not made: " + source + " to " + destination + ".",
                MsgAssignerArgs.StatusMessageDuration.MediumDuration));
        }

        public void HandleCleanup()
        {
            // Nothing recorded means no dual-domain route of this host was decided, so no summary
            // is posted.
            if (!inhibitions.Any())
            {
                return;
            }
            // For example, [false, false] posts "all made", [true, true] posts "none made" and
            // [true, false] posts "some not made". Both warnings stay up until acknowledged.
            if (inhibitions.All(inhibited => !inhibited))
            {
                StatusBar.SendMessage(new StatusMsgEventArgs("All Dante dual-domain routes have been made.",
                    MsgAssignerArgs.StatusMessageDuration.MediumDuration));
            }
            else if (inhibitions.All(inhibited => inhibited))
            {
                // lastSignalFlow is always set when the list is non-empty, because an outcome is
                // recorded only after the flow has been stored.
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    "No routes have been made: Insufficient Dante dual-domain " + lastSignalFlow.ToRouteKind() + ".",
                    MsgAssignerArgs.StatusMessageDuration.PermanentUntilAcknowledged));
            }
            else
            {
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    "Some routes have not been made: Insufficient Dante dual-domain " + lastSignalFlow.ToRouteKind() +
                    ".",
                    MsgAssignerArgs.StatusMessageDuration.PermanentUntilAcknowledged));
            }
        }

        private static NameOptions GetNameOptions()
        {
            return NameOptions.HideDotsInNames | NameOptions.HideLatencyCompensationInfo | NameOptions.HideDanteDeviceMarker;
        }
    }
}
