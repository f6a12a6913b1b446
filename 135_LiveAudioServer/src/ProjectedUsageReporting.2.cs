/*
 * Shows the projected channel count for each Dante direction. One ProjectedUsageFunction is
 * created per direction, and each one is driven by UsageChanged through its base class.
 * UpdateDisplay sends ChannelsInUse only when it differs from the last value sent.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(AssemblyCollectionSymbolSite))]
    sealed class ProjectedUsageReporting : AssemblyCollectionSymbolSite
    {
        [ImportingConstructor]
        private ProjectedUsageReporting(AggregatedProjectedResourcesUsageReporter usageReporter)
        {
            DanteDirections.ForEach(direction => new ProjectedUsageFunction(usageReporter, direction));
        }

        private sealed class ProjectedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// This is null before the first send, so the call from Initialise always displays a
            /// value.
            /// </summary>
            private uint? lastDisplayedValue;

            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter usageReporter, SignalFlows direction)
                : base("ProjectedUsage", direction, DisplayAs.AudioLevel, usageReporter)
            {
                Initialise();
            }

            protected override void UpdateDisplay()
            {
                // Usage is read once, so the check and the send below both use the same snapshot
                // of figures.
                var usage = Usage;

                var channelsInUse = usage.ChannelsInUse;
                // An unchanged count is skipped. For example, if the count goes 4, 4, 6, only 4
                // and 6 are sent.
                if (lastDisplayedValue.HasValue && lastDisplayedValue == channelsInUse)
                    return;

                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                lastDisplayedValue = channelsInUse;
            }
        }
    }
}
