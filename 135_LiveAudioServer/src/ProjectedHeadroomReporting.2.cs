/*
 * Shows the projected headroom for each Dante direction and warns when it runs out. One
 * ProjectedHeadroomFunction is created per direction. Each one sends Headroom only when the value
 * differs from the last value sent.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(AssemblyCollectionSymbolSite))]
    internal sealed class ProjectedHeadroomReporting : AssemblyCollectionSymbolSite
    {
        [ImportingConstructor]
        private ProjectedHeadroomReporting(AggregatedProjectedResourcesUsageReporter usageReporter)
        {
            DanteDirections.ForEach(direction => new ProjectedHeadroomFunction(usageReporter, direction));
        }

        private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
        {
            private uint? lastDisplayedValue;

            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage usageReporter, SignalFlows direction)
                : base("ProjectedHeadroom", direction, DisplayAs.AudioLevel, usageReporter)
            {
                Initialise();
            }

            protected override void UpdateDisplay()
            {
                var usage = Usage;

                var headroom = usage.Headroom;
                // Repeated headroom values are skipped. This also keeps the warning below from
                // being raised again.
                if (lastDisplayedValue.HasValue && lastDisplayedValue == headroom)
                    return;
                
                SendToDisplays(new IntValueEventArgs((int)headroom));
                lastDisplayedValue = headroom;

                // The warning fires only on a change to 0 while channels are in use. For example,
                // headroom going from 3 to 0 warns once, and staying at 0 stays silent. A maximum
                // of 0 with no channels used never warns.
                if (headroom == 0 && usage.ChannelsInUse != 0)
                {
                    // DirectionName supplies the direction wording inside the message.
                    var warningMsgEventArgs = new WarningMsgEventArgs(String.Format("All Dante dual-domain {0} have now been used.", DirectionName), MsgAssignerArgs.StatusMessageDuration.Medium);
                    StatusBar.SendMessage(warningMsgEventArgs);
                }
            }
        }
    }
}
