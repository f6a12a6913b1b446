/*
 * Publishes, for each Dante direction, the channel count the allocated-resources reporter gives as
 * in use, as a read-only value on an analog clock face. The exported class builds one function per
 * direction, and each function sends a count only when it differs from the last one it sent.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer {
    [Export(typeof(ControlEditorActivityQueue))]
    internal sealed class AllocatedUsageReporting : ControlEditorActivityQueue {
        [ImportingConstructor]
        private AllocatedUsageReporting(AggregatedAllocatedResourcesUsageReporter reporter) {
            DanteDirections.ForEach(
                flow => new AllocatedUsageFunction(reporter, flow));
        }

        private sealed class AllocatedUsageFunction : DualDomainUsageFunction {
            private UInt32? lastValue;

            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter reporter , SignalFlows flow)
                : base("AllocatedUsage" , flow , DisplayAs.AnalogClockFace , reporter) {

                PublishInitialValue();
            }

            protected override void UpdateValue() {
                var channelsInUse = CurrentUsage.ChannelsInUse;
                // lastValue starts null, so the first comparison is false and construction always
                // sends the starting count, even 0.
                if(lastValue == channelsInUse) {
                    return;
                }

                SendToDisplays(new IntValueEventArgs((Int32)channelsInUse));
                lastValue = channelsInUse;
            }
        }
    }
}
