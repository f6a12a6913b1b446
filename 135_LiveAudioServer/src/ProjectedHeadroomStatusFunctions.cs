/*
 * Creates one status function per Dante signal-flow direction showing the projected headroom from
 * the projected-resources reporter. Each function sends the headroom only when it changes. When
 * the headroom changes to zero while channels are in use, it also posts a long warning to the
 * status bar.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    [Export(typeof(ConditionQueueConditionSet))]
    internal sealed class ProjectedHeadroomStatusFunctions : ConditionQueueConditionSet
    {
        [ImportingConstructor]
        private ProjectedHeadroomStatusFunctions(AggregatedProjectedResourcesUsageReporter projectedResourcesReporter)
        {
            DanteSignalFlowDirections.ForEach(signalFlowDirection => new ProjectedHeadroomFunction(projectedResourcesReporter, signalFlowDirection));
        }

        private sealed class ProjectedHeadroomFunction : DualDomainResourceUsageFunction
        {
            private uint? displayedHeadroom;

            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage resourcesReporter, SignalFlows signalFlowDirection)
                : base("ProjectedHeadroom", signalFlowDirection, DisplayAs.StatusPaneWithIcon, resourcesReporter)
            {
                Initialize();
            }

            protected override void UpdateDisplayedValue()
            {
                var usage = this.Usage;
                var headRoom = usage.Headroom;

                if (this.displayedHeadroom.HasValue && displayedHeadroom == headRoom)
                    return;

                SendToDisplays(new IntValueEventArgs((int)headRoom));
                this.displayedHeadroom = headRoom;

                // The warning is reached only on a change of value, so repeated updates at zero
                // don't repeat it; Initialize can raise it at once if the first value is zero.
                // Zero headroom with no channels in use stays silent.
                if (headRoom == 0 && usage.ChannelsInUse != 0)
                    StatusBar.SendMessage(new WarningMsgEventArgs("All Dante dual-domain " + this.DirectionDisplayString + " have now been used.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }
    }
}
