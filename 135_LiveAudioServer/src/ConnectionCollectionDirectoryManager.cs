/*
 * Exported MEF part that creates one allocated-usage status function for each of the Primary and
 * Secondary flows. Each function shows the reporter's ChannelsInUse for its flow as a number. It
 * sends a value only when the count differs from the last one sent. The created functions are not
 * stored; the base class's subscription to the reporter keeps them reachable.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    [Export(typeof(ActivatorSetDirectoryManager))]
    sealed class ConnectionCollectionDirectoryManager : ActivatorSetDirectoryManager
    {
        [ImportingConstructor]
        ConnectionCollectionDirectoryManager(AggregatedAllocatedResourcesUsageReporter reporter)
        {
            // The factory carries the reporter so that its Create method fits the
            // Action<SignalFlows> that ReplaceDomain expects.
            var factory = new AllocatedUsageFunctionFactory();
            factory.reporter = reporter;
            DomainTokenDirectoryManager.ReplaceDomain(factory.Create);
        }

        sealed class AllocatedUsageFunctionFactory
        {
            public AggregatedAllocatedResourcesUsageReporter reporter;

            internal void Create(SignalFlows flow)
            {
                // The instance is discarded here; its constructor has already subscribed it to the
                // reporter and sent the first value.
                new AllocatedUsageFunction(this.reporter, flow);
            }
        }

        sealed class AllocatedUsageFunction : AddinTokenDirectoryManager
        {
            private uint? lastChannelsInUse;

            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter reporter, SignalFlows flow)
                : base("AllocatedUsage", flow, DisplayAs.Number, reporter)
            {
                CheckPage();
            }

            protected override void SplitMethod()
            {
                uint channelsInUse = FreePlugin.ChannelsInUse;
                // Repeated counts are dropped; for example, 8 then 8 sends once, and 8 then 9
                // sends 9.
                if (lastChannelsInUse.HasValue && lastChannelsInUse.Value == channelsInUse)
                {
                    return;
                }
                // The unsigned count is cast to int for the integer display event.
                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                lastChannelsInUse = channelsInUse;
            }
        }
    }
}
