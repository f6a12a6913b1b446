/*
 * Publishes, for each Dante direction, the channel count the projected-resources reporter gives as
 * in use, on an analog clock face. It matches the allocated version but reads the projected
 * reporter. Each function sends a count only when it differs from the last one it sent.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer {
    [Export(typeof(ControlEditorActivityQueue))]
    internal sealed class ProjectedUsageReporting : ControlEditorActivityQueue {
        [ImportingConstructor]
        private ProjectedUsageReporting(AggregatedProjectedResourcesUsageReporter reporter) {
            DanteDirections.ForEach(
                flow => new ProjectedUsageFunction(reporter, flow));
        }

        private sealed class ProjectedUsageFunction : DualDomainUsageFunction {
            private UInt32? lastValue;

            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter reporter , SignalFlows flow)
                : base("ProjectedUsage" , flow , DisplayAs.AnalogClockFace , reporter) {

                PublishInitialValue();
            }

            protected override void UpdateValue() {
                var channelsInUse = CurrentUsage.ChannelsInUse;
                // The null lastValue makes the first comparison false, so construction always
                // publishes the starting count.
                if(lastValue == channelsInUse) {
                    return;
                }

                SendToDisplays(new IntValueEventArgs((Int32)channelsInUse));
                lastValue = channelsInUse;
            }
        }
    }
}
