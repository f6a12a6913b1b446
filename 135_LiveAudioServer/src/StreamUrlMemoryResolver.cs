/*
 * Holds back dual-domain Dante routes that have no bandwidth headroom, and reports the outcome on
 * the status bar. The shared inhibitor works in passes. HandlePrepare clears the recorded results.
 * IsRouteInhibited checks each route and records a result for each dual-domain route of this host
 * that has a signal flow. HandleInhibitedRoute warns about each route not made, and HandleCleanup
 * sums up the pass. The extension classes turn a flow into "outputs" or "inputs" and shorten
 * routed names according to display flags.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsRouting))]
    internal sealed class DualDomainBandwidthRouteInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        private readonly IReportsDualDomainResourcesUsage usageReporter;
        private readonly HostID localHostId;
        /// <summary>
        /// One entry per checked dual-domain route since the last HandlePrepare, where true means
        /// the route was held back. HandleCleanup reads these entries to choose its summary.
        /// </summary>
        private readonly List<bool> inhibitedResults = new List<bool>();

        /// <summary>
        /// Flow of the most recently recorded route, used as the direction word in HandleCleanup. A
        /// pass that mixes directions names only the last one.
        /// </summary>
        private SignalFlows lastSignalFlow;

        [ImportingConstructor]
        private DualDomainBandwidthRouteInhibitor(AggregatedDualDomainRoutesReporter routesReporter,
                                                  AggregatedProjectedResourcesUsageReporter usageReporter,
                                                  IProvidesLocalHost localHostProvider)
        {
            this.routesReporter = routesReporter;
            this.usageReporter = usageReporter;
            localHostId = localHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            inhibitedResults.Clear();
        }

        public bool IsRouteInhibited(Route route)
        {
            // Routes requested by other hosts, routes not crossing domains for this host, and
            // routes with no flow are let through and leave no entry.
            if (route.ClientID.Equals(localHostId) == false)
                return false;

            if (route.IsDualDomain(localHostId) == false)
                return false;

            var danteUsage = usageReporter.Usage;
            var flow = route.GetSignalFlowWithRespectToHost(localHostId);
            if (flow == SignalFlows.None)
                return false;

            lastSignalFlow = flow;

            // An already-routed source is let through and recorded as made, without looking at
            // headroom.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
			{
				inhibitedResults.Add(false);
				return false;
			}

            var usage = danteUsage.BandwidthUsageByDanteDirection[flow];
            // Held back only when the headroom in this direction is exactly zero; any positive
            // headroom lets the route through.
            var inhibited = usage.Headroom == 0;

            inhibitedResults.Add(inhibited);

            return inhibited;
        }

        public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
        {
            var sourceString = route.Source.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.Name).Decorate(DisplayOptions());
            var destString = route.Destination.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.Name).Decorate(DisplayOptions());
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route not made: {0} to {1}.", sourceString, destString), MsgAssignerArgs.StatusMessageDuration.Fast));
        }

        public void HandleCleanup()
        {
            // No entries means no relevant routes were checked, so no summary is shown.
            if (inhibitedResults.Any() == false)
                return;

            // For example, results [false, false] give the success message, [true, true] give the
            // "no routes" warning, and [true, false] give the "some routes" warning.
            if (inhibitedResults.All(inhibited => !inhibited))
            {
                StatusBar.SendMessage(new StatusMsgEventArgs("All Dante dual-domain routes have been made.", MsgAssignerArgs.StatusMessageDuration.Fast));
            }
            else
                if (inhibitedResults.All(inhibited => inhibited))
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("No routes have been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.ToDirectionName()), MsgAssignerArgs.StatusMessageDuration.Normal));
                }
                else
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Some routes have not been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.ToDirectionName()), MsgAssignerArgs.StatusMessageDuration.Normal));
                }
        }

        private static RoutedDestinationsViewer DisplayOptions()
        {
            return RoutedDestinationsViewer.NameOnly | RoutedDestinationsViewer.CompressedDestination | RoutedDestinationsViewer.NoMadiStringExtension;
        }
    }

    public static class SignalFlowsExtensions
    {
        public static string ToDirectionName(this SignalFlows signalFlow)
        {
            switch (signalFlow)
			{
                case SignalFlows.SourceToDest:
                    return "outputs";
                case SignalFlows.DestToSource:
                    return "inputs";

                default:
                    // None and any other value throw. HandleCleanup gets a valid flow only because
                    // a recorded entry always follows setting lastSignalFlow to a real flow.
                    throw new ArgumentOutOfRangeException(
                        string.Format("Only {0} and {1} currently handled, received {2} instead.",
                                         SignalFlows.SourceToDest,
                                         SignalFlows.DestToSource,
                                         signalFlow));
			}
        }
    }

    public static class RoutedNameExtensions
    {
        public static string Decorate(this string name, RoutedDestinationsViewer options)
        {
            if (options.HasOption(RoutedDestinationsViewer.NameOnly))
                name = name.Replace('.', ' ');

            if (options.HasOption(RoutedDestinationsViewer.CompressedDestination))
                name = name.Replace("(Compensated)", "(Comp)");

            // The two-character " M" suffix is cut off only at the very end of the name, e.g. "Out
            // 1 M" becomes "Out 1".
            if (options.HasOption(RoutedDestinationsViewer.NoMadiStringExtension)
                    && name.EndsWith(" M"))
                name = name.Remove(name.Length - 2, 2);

            return name;
        }

        public static bool HasOption(this RoutedDestinationsViewer options, RoutedDestinationsViewer option)
        {
            // True only when every bit of option is set in options, so a zero option always counts
            // as present.
            return ((options & option) == option);
        }
    }
}
