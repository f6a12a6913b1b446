/*
 * Publishes the projected channel count for each Dante signal flow, Input then Output, using the
 * aggregated projected-usage reporter. Each function pushes its first value from the constructor,
 * and afterwards only values that differ from the last one sent.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(NodeLayoutDatabaseEditor))]
    internal sealed class ProjectedUsagePublisher : NodeLayoutDatabaseEditor
    {
        [ImportingConstructor]
        private ProjectedUsagePublisher( AggregatedProjectedResourcesUsageReporter reporter )
        {
            SignalFlowsHelper.ForEachSignalFlow(
                signalFlow => new ProjectedUsageFunction( reporter, signalFlow )
            );
        }

        private sealed class ProjectedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// Null before the first send, so the initial value is always published, even when it
            /// is zero.
            /// </summary>
            private uint? lastSentValue;

            public ProjectedUsageFunction
            (
                AggregatedProjectedResourcesUsageReporter reporter
                , SignalFlows signalFlow
            )
                : base( "ProjectedUsage", signalFlow, DisplayAs.InteractiveInt, reporter )
            {
                PublishInitialValue();
            }

            protected override void UpdateValue()
            {
                uint channelsInUse = base.CurrentUsage.ChannelsInUse;

                // A usage change that leaves the count the same, for example 8 and then 8, sends
                // nothing.
                if( lastSentValue.HasValue && lastSentValue.Value == channelsInUse )
                {
                    return;
                }

                SendToDisplays( new IntValueEventArgs( (int)channelsInUse ) );
                lastSentValue = channelsInUse;
            }
        }
    }
}
