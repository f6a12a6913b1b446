/*
 * Creates one projected-headroom display function for each Dante direction from the aggregated
 * projected-resources reporter. Each function sends the headroom whenever it changes. When
 * headroom reaches zero while channels are in use, it also posts a status-bar warning that the
 * direction's dual-domain resources are used up.
 */
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(XmlFileResolverOutlineAttribute))]
    sealed class ProjectedHeadroomReporting : XmlFileResolverOutlineAttribute
    {
        [ImportingConstructor]
        ProjectedHeadroomReporting(AggregatedProjectedResourcesUsageReporter reporter)
        {
            DanteDirections.ForEach(
                direction => new ProjectedHeadroomFunction(reporter, direction));
        }
        private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// Null until the first send, so the first update always sends. It can warn at once if
            /// headroom starts at zero with channels in use.
            /// </summary>
            private uint? lastSentValue;
            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows direction)
                : base("ProjectedHeadroom", direction, DisplayAs.Large5DigitIntWithColour, reporter)
            {
                Initialise();
            }
            protected override void UpdateDisplay()
            {
                BandwidthUsage use = CurrentUsage;
                uint head = use.Headroom;
                if (lastSentValue.HasValue)
                {
                    uint c = lastSentValue.Value;
                    if (c == head)
                    {
                        return;
                    }
                }
                
                SendToDisplays(new IntValueEventArgs((int)head));
                lastSentValue = head;

                // Because this follows the unchanged check, the warning is posted once per change
                // to zero, not on every usage event while headroom stays zero. Headroom 0 with 0
                // channels in use gives no warning.
                if (head == 0 && use.ChannelsInUse != 0)
                {
                    StatusBar.SendMessage(
                        new WarningMsgEventArgs(
                            "All Dante dual-domain " + DirectionName + " have now been used.",
                            MsgAssignerArgs.StatusMessageDuration.InCaseTheyMiss));
                }
            }
        }
    }
}
