/*
 * Publishes, for each Dante direction, the headroom the projected-resources reporter gives, on an
 * analog clock face. It warns on the status bar when that headroom runs out. Each function sends
 * only changed values, and the warning is raised only when a change lands on zero while channels
 * are in use.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer {
    [Export(typeof(ControlEditorActivityQueue))]
    internal sealed class ProjectedHeadroomReporting : ControlEditorActivityQueue {
        [ImportingConstructor]
        private ProjectedHeadroomReporting(AggregatedProjectedResourcesUsageReporter reporter) {
            DanteDirections.ForEach(
                flow => new ProjectedHeadroomFunction(reporter, flow));
        }

        private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction {
            private UInt32? lastValue;

            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter , SignalFlows flow)
                : base("ProjectedHeadroom" , flow , DisplayAs.AnalogClockFace , reporter) {

                PublishInitialValue();
            }

            protected override void UpdateValue() {
                var bandwidthUsage = CurrentUsage;
                var headroom = bandwidthUsage.Headroom;

                if(lastValue == headroom) {
                    return;
                }

                SendToDisplays(new IntValueEventArgs((Int32)headroom));
                lastValue = headroom;

                // Because the early return skips unchanged values, the warning fires once per drop
                // to zero. Headroom going from 2 to 0 with 64 channels in use warns, and a later
                // update still at 0 does not. Zero headroom with no channels in use never warns.
                // The warning can also come from the constructor's initial publish.
                if(headroom == 0 && bandwidthUsage.ChannelsInUse != 0) {
                    StatusBar.SendMessage(new WarningMsgEventArgs(
                                          "All Dante dual-domain " + DirectionName + " have now been used." ,
                                          MsgAssignerArgs.StatusMessageDuration.Default ,
                                          Guid.Empty));
                }
            }
        }
    }
}
