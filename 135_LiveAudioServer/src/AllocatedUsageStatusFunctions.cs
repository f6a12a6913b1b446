/*
 * Creates one status function per Dante signal-flow direction. Each function shows how many
 * channels the allocated-resources reporter counts as in use. The container builds the set through
 * its importing constructor. Each function's base class subscribes to usage changes and calls
 * UpdateDisplayedValue, which sends a value only when the count differs from the last one sent.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [Export(typeof(ConditionQueueConditionSet))]
    internal sealed class AllocatedUsageStatusFunctions : ConditionQueueConditionSet
    {
        [ImportingConstructor]
        private AllocatedUsageStatusFunctions(AggregatedAllocatedResourcesUsageReporter allocatedResourcesReporter)
        {
            // The new functions are not stored here; each one is referenced by the UsageChanged
            // handler that its base constructor attaches to the reporter.
            DanteSignalFlowDirections.ForEach(signalFlowDirection => new AllocatedUsageFunction(allocatedResourcesReporter, signalFlowDirection));
        }

        private sealed class AllocatedUsageFunction : DualDomainResourceUsageFunction
        {
            private uint? displayedChannelsInUse;
            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter resourcesReporter, SignalFlows signalFlowDirection)
                : base("AllocatedUsage", signalFlowDirection, DisplayAs.StatusPaneWithIcon, resourcesReporter)
            {
                Initialize();
            }
            protected override void UpdateDisplayedValue()
            {
                var channelsInUse = Usage.ChannelsInUse;

                // The field starts null, so the first call always sends. After that an unchanged
                // count is skipped; for example, counts of 4 and then 4 send only once.
                if (this.displayedChannelsInUse.HasValue && displayedChannelsInUse == channelsInUse)
                    return;

                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                this.displayedChannelsInUse = channelsInUse;
            }
        }
    }
}
