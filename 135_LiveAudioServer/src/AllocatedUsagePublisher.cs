/*
 * Publishes the allocated channel count for each Dante signal flow as an interactive integer. The
 * constructor builds one function for Input and then one for Output, each bound to the aggregated
 * allocated-usage reporter. The functions are not stored; instead, the base class subscribes each
 * one to the reporter's UsageChanged event.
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
    internal sealed class AllocatedUsagePublisher : NodeLayoutDatabaseEditor
    {
        [ImportingConstructor]
        private AllocatedUsagePublisher( AggregatedAllocatedResourcesUsageReporter reporter )
        {
            SignalFlowsHelper.ForEachSignalFlow
            ( 
                signalFlow => new AllocatedUsageFunction( reporter, signalFlow )
            );
        }

        private sealed class AllocatedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// Null until the first send, so the first UpdateValue always publishes, even when the
            /// count is zero.
            /// </summary>
            private uint? lastSentValue;

            public AllocatedUsageFunction
            (
                AggregatedAllocatedResourcesUsageReporter reporter
                , SignalFlows signalFlow
            )
                : base( "AllocatedUsage", signalFlow, DisplayAs.InteractiveInt, reporter )
            {
                PublishInitialValue();
            }

            protected override void UpdateValue()
            {
                uint channelsInUse = base.CurrentUsage.ChannelsInUse;

                // Skips repeated counts so that displays only receive changes; for example, counts
                // of 4, 4 and 5 send 4 and then 5.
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
