/*
 * Creates one status function per Dante signal-flow direction showing the channels in use
 * according to the projected-resources reporter. Each function's base subscribes to usage changes
 * and calls UpdateDisplayedValue, which sends only changed counts.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [Export(typeof(ConditionQueueConditionSet))]
    internal sealed class ProjectedUsageStatusFunctions : ConditionQueueConditionSet
    {
        [ImportingConstructor]
        private ProjectedUsageStatusFunctions(AggregatedProjectedResourcesUsageReporter projectedResourcesReporter)
        {
            // The new functions are not stored here; each stays referenced by the UsageChanged
            // handler attached in its base constructor.
            DanteSignalFlowDirections.ForEach(signalFlowDirection => new ProjectedUsageFunction(projectedResourcesReporter, signalFlowDirection));
        }

        private sealed class ProjectedUsageFunction : DualDomainResourceUsageFunction
        {
            private uint? displayedChannelsInUse;

            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter resourcesReporter, SignalFlows signalFlowDirection)
                : base("ProjectedUsage", signalFlowDirection, DisplayAs.StatusPaneWithIcon, resourcesReporter)
            {
                Initialize();
            }

            protected override void UpdateDisplayedValue()
            {
                var channelsInUse = Usage.ChannelsInUse;

                // The null start makes the first call always send. Later calls skip an unchanged
                // count; for example, 2, 2, 3 sends 2 and then 3.
                if (this.displayedChannelsInUse.HasValue && displayedChannelsInUse == channelsInUse)
                    return;

                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                this.displayedChannelsInUse = channelsInUse;
            }
        }
    }
}
