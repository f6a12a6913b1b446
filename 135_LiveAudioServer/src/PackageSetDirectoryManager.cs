/*
 * Exported MEF part that creates one projected-headroom status function for each of the Primary
 * and Secondary flows. Each function shows the flow's Headroom as a number, sending it only when
 * it differs from the last value sent. When headroom reaches zero while channels are in use, it
 * also posts a permanent status-bar warning.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    [Export(typeof(ActivatorSetDirectoryManager))]
    sealed class PackageSetDirectoryManager : ActivatorSetDirectoryManager
    {
        [ImportingConstructor]
        private PackageSetDirectoryManager(AggregatedProjectedResourcesUsageReporter reporter)
        {
            var factory = new ProjectedHeadroomFunctionFactory();
            factory.reporter = reporter;
            DomainTokenDirectoryManager.ReplaceDomain(factory.Create);
        }

        sealed class ProjectedHeadroomFunctionFactory
        {
            public AggregatedProjectedResourcesUsageReporter reporter;

            internal void Create(SignalFlows flow)
            {
                new ProjectedHeadroomFunction(this.reporter, flow);
            }
        }

        sealed class ProjectedHeadroomFunction : AddinTokenDirectoryManager
        {
            private uint? lastHeadroom;

            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows flow)
                : base("ProjectedHeadroom", flow, DisplayAs.Number, reporter)
            {
                CheckPage();
            }

            protected override void SplitMethod()
            {
                // Read once so that Headroom and ChannelsInUse below come from the same usage
                // object.
                var usage = FreePlugin;
                uint headroom = usage.Headroom;
                // Because unchanged values return early, the warning below fires on the change to
                // zero, not on every usage event while headroom stays at zero.
                if (lastHeadroom.HasValue && lastHeadroom.Value == headroom)
                {
                    return;
                }

                SendToDisplays(new IntValueEventArgs((int)headroom));
                lastHeadroom = headroom;

                // For example, headroom 0 with 16 channels in use warns, while headroom 0 with 0
                // channels in use stays silent.
                if (headroom == 0 && usage.ChannelsInUse != 0)
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs
                                              ("All Dante dual-domain " + ConnectForm +
                                               " have now been used.", MsgAssignerArgs.StatusMessageDuration.Permanent));
                }
            }
        }
    }
}
