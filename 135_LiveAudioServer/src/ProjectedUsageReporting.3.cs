/*
 * Creates one projected-usage display function for each Dante direction, all driven by the
 * aggregated projected-resources reporter. Each function sends the projected channels-in-use count
 * to displays whenever it differs from the last value sent.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.StatusBarLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(XmlFileResolverOutlineAttribute))]
    sealed class ProjectedUsageReporting : XmlFileResolverOutlineAttribute
    {
        [ImportingConstructor]
        ProjectedUsageReporting(AggregatedProjectedResourcesUsageReporter reporter)
        {
            DanteDirections.ForEach(
                direction => new ProjectedUsageFunction(reporter, direction));
        }
        private sealed class ProjectedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// Null until the first send, so the first call, made from Initialise, always sends,
            /// even zero.
            /// </summary>
            private uint? lastSentValue;
            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter reporter, SignalFlows direction)
                : base("ProjectedUsage", direction, DisplayAs.Large5DigitIntWithColour, reporter)
            {
                Initialise();
            }
            protected override void UpdateDisplay()
            {
                uint chan = this.CurrentUsage.ChannelsInUse;
                if (lastSentValue.HasValue)
                {
                    uint c = lastSentValue.Value;
                    // Example: last sent 48 and current 48 returns without sending. Current 50
                    // sends 50 and records it.
                    if (c == chan)
                    {
                        return;
                    }
                }
                SendToDisplays(new IntValueEventArgs((int)chan));
                lastSentValue = chan;
            }
        }
    }
}
