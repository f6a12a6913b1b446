/*
 * Shows the allocated channel count for each Dante direction on the displays. The constructor
 * creates one AllocatedUsageFunction for TxOut and one for RxIn through DanteDirections. Each
 * function subscribes to the reporter through its base class and redraws whenever usage changes.
 * UpdateDisplay sends ChannelsInUse only when it differs from the value it last sent.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(AssemblyCollectionSymbolSite))]
    sealed class AllocatedUsageReporting : AssemblyCollectionSymbolSite
    {
        [ImportingConstructor]
        private AllocatedUsageReporting(AggregatedAllocatedResourcesUsageReporter usageReporter)
        {
            // The functions are not kept in a field. Each stays referenced by the reporter through
            // the UsageChanged handler that the base constructor attaches.
            DanteDirections.ForEach(direction => new AllocatedUsageFunction(usageReporter, direction));
        }

        private sealed class AllocatedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// This is null until the first send, so the call from Initialise always reaches the
            /// displays.
            /// </summary>
            private uint? lastDisplayedValue;

            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter usageReporter, SignalFlows direction)
                : base("AllocatedUsage", direction, DisplayAs.AudioLevel, usageReporter)
            {
                Initialise();
            }

            protected override void UpdateDisplay()
            {
                var channelsInUse = Usage.ChannelsInUse;
                // An unchanged count is skipped. For example, if the count goes 12, 12, 13, only
                // two values are sent: 12 and 13.
                if (lastDisplayedValue.HasValue && lastDisplayedValue == channelsInUse)
                    return;

                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                lastDisplayedValue = channelsInUse;
            }
        }
    }
}
