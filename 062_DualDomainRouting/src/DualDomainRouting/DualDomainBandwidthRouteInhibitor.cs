/*
 * Limits dual-domain routes on the local host to the bandwidth that has been allocated, one
 * routing batch at a time. HandlePrepare clears the recorded decisions. Each IsRouteInhibited call
 * that gets past the early filters records one bool and blocks when the aggregated usage shows
 * zero headroom for the route's signal flow. HandleInhibitedRoute posts a long-lived warning for
 * each blocked route. HandleCleanup then reads the recorded bools and posts at most one persistent
 * summary. The calls must run in the order Prepare, the per-route checks, then Cleanup, because
 * the decision list and the last blocked flow are shared between them.
 */
namespace DualDomainRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PRIRORA.RoutingEngine;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IInhibitsRouting))]
    [SuppressMessage("Microsoft.Reliability", "CA2003:DoNotRaiseReservedExceptionTypes", Justification = "Suppressed as per MEF's behaviour http://mef.codeplex.com/wikipage?title=MEF%20Coding%20Patterns%20and%20Suggestions")]
    internal sealed class DualDomainBandwidthRouteInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter _aggregatedDualDomainRoutesReporter;
        /// <summary>
        /// Holds one entry per route that reached the already-routed check or the headroom check.
        /// Routes dropped by the earlier filters add nothing, so they do not affect the cleanup
        /// summary.
        /// </summary>
        private readonly List<bool> _routeInhibitions = new List<bool>();
        private readonly IReportsDualDomainResourcesUsage _aggregatedResourcesUsageReporter;
        private readonly HostID _localHostId;
        /// <summary>
        /// HandlePrepare does not reset this field. Cleanup reads it only when the list holds a
        /// true, and each true is set in the same call that assigns this field, so the value always
        /// comes from the current batch.
        /// </summary>
        private SignalFlows _activeSignalFlows;

        [ImportingConstructor]
        private DualDomainBandwidthRouteInhibitor(AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter, AggregatedProjectedResourcesUsageReporter aggregatedDualDomainResourcesUsageReporter)
        {
            _aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
            _aggregatedResourcesUsageReporter = aggregatedDualDomainResourcesUsageReporter;
            // The local host ID is read once, when the part is composed, and is never refreshed.
            _localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            _routeInhibitions.Clear();
        }

        public bool IsRouteInhibited(Route route)
        {
            // A route requested by another client is let through without being recorded.
            if (!route.ClientID.Equals(_localHostId))
            {
                return false;
            }

            if (!route.IsDualDomain(_localHostId))
            {
                return false;
            }
            
            // The usage snapshot is only used later by the headroom lookup.
            var resourcesUsage = _aggregatedResourcesUsageReporter.Usage;
            var signalFlowWithRespectToHost = route.GetSignalFlowWithRespectToHost(_localHostId);
            if (signalFlowWithRespectToHost == SignalFlows.None)
            {
                return false;
            }

            // A source that has already been routed is recorded as allowed, so it counts as a made
            // route in the summary and skips the headroom check.
            if (_aggregatedDualDomainRoutesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                _routeInhibitions.Add(false);
                return false;
            }

            var bandwithUsage = resourcesUsage.BandwidthUsageByDanteDirection[signalFlowWithRespectToHost];
            // Only exactly zero headroom blocks a route. This method never reduces the headroom,
            // so routes later in the batch see whatever usage the reporter holds when they are
            // checked.
            var hasInadequateAllocatedResource = bandwithUsage.Headroom == 0;
            // Holds the flow of the last route held back, so the cleanup message names only that
            // one direction even if the batch mixed inputs and outputs.
            if (hasInadequateAllocatedResource)
            {
                _activeSignalFlows = signalFlowWithRespectToHost;
            }
            _routeInhibitions.Add(hasInadequateAllocatedResource);
            return hasInadequateAllocatedResource;
        }

        public void HandleInhibitedRoute(Route route)
        {
            string sourceDomainName = route.Source.Address.ToDecoratedString().Format(GetStatusBarFormatFlags());
            string destinationDomainName = route.Destination.Address.ToDecoratedString().Format(GetStatusBarFormatFlags());

            StatusBar.SendMessage(new WarningMsgEventArgs(
                "Route not made: " + sourceDomainName + " to " + destinationDomainName + ".",
                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        public void HandleCleanup()
        {
            // If nothing was recorded in this batch, no summary is sent.
            if (!_routeInhibitions.Any())
            {
                return;
            }

            if (_routeInhibitions.All(n => !n))
            {
                return;
            }

            // For example, [true, true] gives "No routes…", [false, true] gives "Some routes…",
            // and [false, false] returned earlier with no message.
            if (_routeInhibitions.All(n => n))
            {
                StatusBar.SendMessage(new WarningMsgEventArgs(
                "No routes have been made: Insufficient Dante dual-domain " + _activeSignalFlows.DirectionAsString() + ".",
                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent));
                return;
            }

            StatusBar.SendMessage(new WarningMsgEventArgs(
                "Some routes have not been made: Insufficient Dante dual-domain " + _activeSignalFlows.DirectionAsString() + ".",
                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent));
        }

        private static StatusBarFormatFlags GetStatusBarFormatFlags()
        {
            return StatusBarFormatFlags.SpaceSeparated |
                   StatusBarFormatFlags.AbbreviateCompensated |
                   StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
}
