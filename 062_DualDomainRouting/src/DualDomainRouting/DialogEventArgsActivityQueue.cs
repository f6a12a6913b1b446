/*
 * Decides, for each route the routing engine checks, whether a dual-domain route from the local
 * host should be held back because Dante bandwidth in its direction has no headroom, and reports
 * the outcome on the status bar. IsRouteInhibited records one boolean per dual-domain route it
 * judges, HandleInhibitedRoute posts a warning for one route, and HandleCleanup turns the recorded
 * booleans into a single summary message. HandlePrepare is the only thing that empties that
 * record, so results build up until it runs. The file also holds a shared channel configuration
 * whose channel count and starting offset are both zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>Tracks resource over-subscription.</summary>
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DualDomainBandwidthInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;
        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;
        /// <summary>
        /// Read once at construction from the local host provider, then compared against the client
        /// and endpoints of every route.
        /// </summary>
        private readonly HostID localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        /// <summary>
        /// Holds one entry per route that reached a bandwidth decision. Routes turned away earlier
        /// as non-local, not dual-domain or without a signal flow add nothing, so an empty list
        /// means no dual-domain route was judged.
        /// </summary>
        private readonly List<bool> inhibitions = new List<bool>();
        /// <summary>
        /// Holds the direction of the most recently judged route, and HandleCleanup names only this
        /// one direction in its summary.
        /// </summary>
        private SignalFlows lastSignalFlow;

        [ImportingConstructor]
        private DualDomainBandwidthInhibitor(AggregatedDualDomainRoutesReporter routesReporter,
            AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
        {
            this.routesReporter = routesReporter;
            this.resourcesUsageReporter = resourcesUsageReporter;
        }

        public void HandlePrepare() => inhibitions.Clear();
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
            var usage = resourcesUsageReporter.Usage;
            var signalFlow = route.GetSignalFlowWithRespectToHost(localHostId);
            // A zero flow gives no direction to look up in the bandwidth table, so the route is
            // let through and not recorded.
            if (signalFlow == 0)
            {
                return false;
            }
            lastSignalFlow = signalFlow;
            // A source that already has a dual-domain route needs no new bandwidth, so the route
            // passes and is recorded as not inhibited.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                inhibitions.Add(false);
                return false;
            }
            var bandwidthUsage = usage.BandwidthUsageByDanteDirection[signalFlow];
            // The route is inhibited only when headroom is exactly zero: headroom 3 lets it pass,
            // and headroom 0 blocks it.
            var inhibited = bandwidthUsage.Headroom == 0u;
            inhibitions.Add(inhibited);
            return inhibited;
        }

        public void HandleInhibitedRoute(Route route)
        {
            var source = StatusBarFormatter.Format(route.Source.Address.ToDecoratedString(DecoratedStringFlags.SpaceSeparated), AllocateFormatFlags());
            var destination = StatusBarFormatter.Format(route.Destination.Address.ToDecoratedString(DecoratedStringFlags.SpaceSeparated), AllocateFormatFlags());
            StatusBar.SendMessage(new WarningMsgEventArgs(
                $@"Route not made: {source} to {destination}.", MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty));
        }

        public void HandleCleanup()
        {
            if (!inhibitions.Any())
            {
                // Nothing to do
                return;
            }
            if (inhibitions.All(inhibited => !inhibited))
            {
                // No DUAL-DOMAIN routes were inhibited
                return;
            }
            // A record of [true, true] sends the "No routes" message and [true, false] sends the
            // "Some routes" message. A record of [false, false] has already returned above.
            if (inhibitions.All(inhibited => inhibited))
            {
                // ALL routes were inhibited
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    $@"No routes have been made: Insufficient Dante dual-domain {lastSignalFlow.DirectionAsString()}.", MsgAssignerArgs.StatusMessageDuration.Normal, Guid.Empty));
            }
            else
            {
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    $@"Some routes have not been made: Insufficient Dante dual-domain {lastSignalFlow.DirectionAsString()}.", MsgAssignerArgs.StatusMessageDuration.Normal, Guid.Empty));
            }
        }

        private static StatusBarFormatFlags AllocateFormatFlags() => StatusBarFormatFlags.SpaceSeparated | StatusBarFormatFlags.AbbreviateCompensated | StatusBarFormatFlags.RemoveMonoLabel;
    }

    internal class EmptyDualDomainChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        private readonly ushort channelCount;
        private readonly ushort startingChannelOffset;

        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first access through the implicit parameterless
        /// constructor, so both fields keep their default value of zero.
        /// </summary>
        private static readonly Lazy<EmptyDualDomainChannelsConfiguration> instance = new Lazy<EmptyDualDomainChannelsConfiguration>();
        public static EmptyDualDomainChannelsConfiguration Instance => instance.Value;

        #endregion
        public ushort ChannelCount => channelCount;
        public ushort StartingChannelOffset => startingChannelOffset;
    }
}
