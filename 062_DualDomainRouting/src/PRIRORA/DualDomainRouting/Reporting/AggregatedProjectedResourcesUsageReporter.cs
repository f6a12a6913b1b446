/*
 * Projects how much of each signal direction's capacity the local host's dual-domain routes will
 * take. It recomputes whenever the shared routes reporter or the allocated usage reporter raises a
 * change. Routes come from the first source, and each direction's maximum bandwidth comes from the
 * second. The result replaces Usage, which raises UsageChanged only when the new value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting.Reporting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class AggregatedProjectedResourcesUsageReporter : IReportsDualDomainResourcesUsage
    {
        #region Instance Members
        private ResourcesUsage _resourcesUsage = ResourcesUsage.None;
        private readonly AggregatedDualDomainRoutesReporter _aggregatedDualDomainRoutesReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter _aggregatedAllocatedResourcesUsageReporter;
        /// <summary>
        /// This is captured once at creation, unlike the routes reporter, which reads the local
        /// host on every check.
        /// </summary>
        private readonly HostID _localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        #endregion

        #region Private Methods

        [ImportingConstructor]
        private AggregatedProjectedResourcesUsageReporter(AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter,
            AggregatedAllocatedResourcesUsageReporter aggregatedAllocatedResourcesUsageReporter)
        {
            _aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
            _aggregatedAllocatedResourcesUsageReporter = aggregatedAllocatedResourcesUsageReporter;
            _aggregatedDualDomainRoutesReporter.RoutesChanged += HandleRoutesChanged;
            _aggregatedAllocatedResourcesUsageReporter.UsageChanged += HandleAllocatedUsageChanged;
            // Computing immediately means Usage moves off ResourcesUsage.None even if neither
            // source ever raises an event.
            RefreshUsage();
        }
        #endregion

        #region IReportsDualDomainResources Members

        public ResourcesUsage Usage
        {
            get { return _resourcesUsage; }
            private set
            {
                // Skipping equal values stops repeated refreshes from both sources from flooding
                // UsageChanged listeners.
                if (_resourcesUsage.Equals(value)) return;
                _resourcesUsage = value;
                RaiseUsageChanged();
            }
        }

        public event EventHandler UsageChanged;

        private void RaiseUsageChanged()
        {
            EventHandler handler = UsageChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void HandleRoutesChanged(object sender, EventArgs e)
        {
            RefreshUsage();
        }

        private void HandleAllocatedUsageChanged(object sender, EventArgs e)
        {
            RefreshUsage();
        }

        #endregion

        #region ResourcesUsage Computation

        private ResourcesUsage ComputeUsage()
        {
            // Both values are read once here, and the routes set is a copy, so the grouping below
            // needs no lock.
            var dualDomainRoutes = _aggregatedDualDomainRoutesReporter.Routes;
            var allocatedResourcesUsage = _aggregatedAllocatedResourcesUsageReporter.Usage;

            var incomingBandwidthUsage = GetBandwidthUsageFor(SignalFlows.Rx, dualDomainRoutes, allocatedResourcesUsage);
            var outgoingBandwidthUsage = GetBandwidthUsageFor(SignalFlows.Tx, dualDomainRoutes, allocatedResourcesUsage);
            return new ResourcesUsage(new Dictionary<SignalFlows, BandwidthUsage>
            {
                {SignalFlows.Rx, incomingBandwidthUsage},
                {SignalFlows.Tx, outgoingBandwidthUsage}
            });
        }

        private void RefreshUsage()
        {
            Usage = ComputeUsage();
        }

        private BandwidthUsage GetBandwidthUsageFor(SignalFlows signalFlow, HashSet<Route> routes, ResourcesUsage resourcesUsage)
        {
            // Routes are grouped by direction relative to the local host, and each group counts
            // distinct source addresses, so several routes from one source count once: routes
            // S1-Rx, S1-Rx and S2-Tx give Rx 1 and Tx 1.
            var groupedRoutes = routes.GroupBy(route => route.GetSignalFlowWithRespectToHost(_localHostId))
            .ToDictionary(group => group.Key, group => (uint)group.Select(route => route.Source.Address).Distinct().Count());
            // A direction with no routes gets 0u in use.
            var currentUsage = groupedRoutes.TryGetValueOrDefault(signalFlow, 0u);
            // Capacity is not computed here; it is taken as it stands from the allocated usage for
            // the same direction.
            var maximumBandwidth = resourcesUsage.BandwidthUsageByDanteDirection[signalFlow].MaximumBandwidth;
            return new BandwidthUsage(currentUsage, maximumBandwidth);
        }
        #endregion
    }
}
