/*
 * Exported MEF part that creates one projected-usage status function for each of the Primary and
 * Secondary flows. Each function shows the projected reporter's ChannelsInUse for its flow as a
 * number. It sends a value only when the count differs from the last one sent. The created
 * functions are not stored; the base class's subscription to the reporter keeps them reachable.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [Export(typeof(ActivatorSetDirectoryManager))]
    sealed class SolutionInvokerDirectoryManager : ActivatorSetDirectoryManager
    {
        [ImportingConstructor]
        SolutionInvokerDirectoryManager(AggregatedProjectedResourcesUsageReporter reporter)
        {
            // The factory carries the reporter so that its Create method fits the
            // Action<SignalFlows> that ReplaceDomain expects.
            var factory = new ProjectedUsageFunctionFactory();
            factory.reporter = reporter;
            DomainTokenDirectoryManager.ReplaceDomain(factory.Create);
        }

        sealed class ProjectedUsageFunctionFactory
        {
            public AggregatedProjectedResourcesUsageReporter reporter;

            internal void Create(SignalFlows flow)
            {
                // The instance is discarded here; its constructor has already subscribed it to the
                // reporter and sent the first value.
                new ProjectedUsageFunction(this.reporter, flow);
            }
        }

        sealed class ProjectedUsageFunction : AddinTokenDirectoryManager
        {
            private uint? lastChannelsInUse;

            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter reporter, SignalFlows flow)
                : base("ProjectedUsage", flow, DisplayAs.Number, reporter)
            {
                CheckPage();
            }

            protected override void SplitMethod()
            {
                uint channelsInUse = FreePlugin.ChannelsInUse;
                // Repeated counts are dropped; for example, 12 then 12 sends once, and 12 then 10
                // sends 10.
                if (lastChannelsInUse.HasValue && lastChannelsInUse.Value == channelsInUse)
                {
                    return;
                }
                SendToDisplays(new IntValueEventArgs((int)channelsInUse));
                lastChannelsInUse = channelsInUse;
            }
        }
    }
}
