/*
 * Decides, per route, whether a Dante dual-domain route on the local host should be held back for
 * lack of bandwidth, and reports the outcome on the status bar. HandlePrepare clears the per-pass
 * record, and IsRouteInhibited appends one entry for each route it actually judges.
 * HandleInhibitedRoute posts a warning naming the source and destination, and HandleCleanup turns
 * the record into one summary message. The record and the last seen signal direction are state
 * shared between these calls, so the summary covers only the routes checked since the last
 * HandlePrepare.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Addresses;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsRouting))]
    internal sealed class DualDomainRouteInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        private readonly IReportsDualDomainResourcesUsage usageReporter;
        private readonly HostID localHostId;
        /// <summary>
        /// Holds one entry per judged route, true when the route was held back. Routes rejected by
        /// the early checks add nothing.
        /// </summary>
        private readonly List<bool> routeInhibitions = new List<bool>();
        /// <summary>
        /// The signal direction of the most recently judged route. The summary warning names only
        /// this direction, even if earlier routes had another.
        /// </summary>
        private SignalFlows lastSignalFlow;

        [ImportingConstructor]
        private DualDomainRouteInhibitor(
            AggregatedDualDomainRoutesReporter routesReporter,
            AggregatedProjectedResourcesUsageReporter usageReporter)
        {
            this.routesReporter = routesReporter;
            this.usageReporter = usageReporter;
            localHostId =
                Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            routeInhibitions.Clear();
        }

        public bool IsRouteInhibited(Route route)
        {
            // Only routes whose client is the local host, that are dual-domain with respect to it,
            // and that have a signal flow are judged. All others are never held back and leave no
            // entry.
            if (!route.ClientID.Equals(localHostId))
            {
                return false;
            }
            if (!route.IsDualDomain(localHostId))
            {
                return false;
            }
            var usage = usageReporter.Usage;
            var queue = route.GetSignalFlowWithRespectToHost(localHostId);
            if (queue == SignalFlows.None)
            {
                return false;
            }
            lastSignalFlow = queue;
            // A source that is already routed is recorded as made without any look at bandwidth.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                routeInhibitions.Add(false);
                return false;
            }
            var bandwidthUsage = usage.BandwidthUsageByDanteDirection[queue];
            // A route is held back only when the headroom for its Dante direction is zero. Any
            // remaining headroom, even one unit, lets it through.
            var flag = bandwidthUsage.Headroom == uint.MinValue;
            routeInhibitions.Add(flag);
            return flag;
        }

        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
            // Both endpoint names include the device name and a bracketed name, then pass through
            // all three abbreviation steps before going into the warning.
            var str1 = route.Source.Address.ToDecoratedString(routingContext.NetManager,
                DecoratedStringFlags.IncludeRoundBracketedName | DecoratedStringFlags.IncludeDeviceName).Abbreviate(NameAbbreviations());
            var str2 = route.Destination.Address.ToDecoratedString(routingContext.NetManager,
                DecoratedStringFlags.IncludeRoundBracketedName | DecoratedStringFlags.IncludeDeviceName).Abbreviate(NameAbbreviations());
            StatusBar.SendMessage(new WarningMsgEventArgs("Route not made: " + str1 + " to " + str2 + ".",
                MsgAssignerArgs.StatusMessageDuration.Short, Guid.Empty));
        }

        public void HandleCleanup()
        {
            // When no routes were judged, no summary message is sent at all.
            if (!routeInhibitions.Any())
            {
                return;
            }
            if (routeInhibitions.All((inhibited => !inhibited)))
            {
                StatusBar.SendMessage(new StatusMsgEventArgs("All Dante dual-domain routes have been made.",
                    MsgAssignerArgs.StatusMessageDuration.Short));
            }
            else if (routeInhibitions.All((inhibited => inhibited)))
            {
                // The all-held-back and mixed warnings use the indefinite duration, while the
                // all-made status uses the short one. ToDescription accepts only Output or Input
                // here.
                StatusBar.SendMessage(new WarningMsgEventArgs("No routes have been made: Insufficient Dante dual-domain " +
                                                              lastSignalFlow.ToDescription() + ".",
                    MsgAssignerArgs.StatusMessageDuration.Indefinite, Guid.Empty));
            }
            else
            {
                StatusBar.SendMessage(new WarningMsgEventArgs("Some routes have not been made: Insufficient Dante dual-domain " +
                                                              lastSignalFlow.ToDescription() + ".",
                    MsgAssignerArgs.StatusMessageDuration.Indefinite, Guid.Empty));
            }
        }

        private static ContextLayoutMethodTree NameAbbreviations()
        {
            return ContextLayoutMethodTree.childWrapper | ContextLayoutMethodTree.previousLine | ContextLayoutMethodTree.logCollection;
        }
    }
}
