/*
 * Publishes the projected headroom for each Dante signal flow, Input then Output, using the
 * aggregated projected-usage reporter. Each function sends only changed headroom values. It posts
 * a long status-bar warning when headroom reaches zero while channels are in use.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(NodeLayoutDatabaseEditor))]
    internal sealed class ProjectedHeadroomPublisher : NodeLayoutDatabaseEditor
    {
        [ImportingConstructor]
        private ProjectedHeadroomPublisher( AggregatedProjectedResourcesUsageReporter reporter )
        {
            SignalFlowsHelper.ForEachSignalFlow(
                signalFlow => new ProjectedHeadroomFunction( reporter, signalFlow )
            );
        }

        private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
        {
            private uint? lastSentValue;

            public ProjectedHeadroomFunction
            (
                IReportsDualDomainResourcesUsage reporter
                , SignalFlows signalFlow
            )
                : base( "ProjectedHeadroom", signalFlow, DisplayAs.InteractiveInt, reporter )
            {
                PublishInitialValue();
            }

            protected override void UpdateValue()
            {
                var usage = CurrentUsage;
                uint headroom = usage.Headroom;

                // Unchanged values return before the warning is reached, so it appears once per
                // transition to zero. For example, headroom 2 and then 0 with 5 channels in use
                // sends 0 and warns, while a further 0 does nothing.
                if( lastSentValue.HasValue && lastSentValue.Value == headroom )
                {
                    return;
                }

                SendToDisplays( new IntValueEventArgs( (int)headroom ) );
                lastSentValue = headroom;

                // Zero headroom with no channels in use sends the value but no warning.
                if( headroom == 0 && usage.ChannelsInUse > 0 )
                {
                    StatusBar.SendMessage( new WarningMsgEventArgs
                    (
                        $"All Dante dual-domain {SignalFlowName} have now been used."
                        , MsgAssignerArgs.StatusMessageDuration.Long
                    ) );
                }
            }
        }
    }
}
