/*
 * Builds one allocated-usage display function for each Dante direction, transmission and
 * reception, and feeds every one from the shared aggregated allocated-resources reporter. Each
 * function shows the current channels-in-use count and sends a new value only when the count
 * differs from the last one sent.
 */
using PRIRORA.ConsoleRouting.Reporting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(XmlFileResolverOutlineAttribute))]
    sealed class AllocatedUsageReporting : XmlFileResolverOutlineAttribute
    {
        [ImportingConstructor]
        AllocatedUsageReporting(AggregatedAllocatedResourcesUsageReporter reporter)
        {
            // The functions are not kept in a field. The base constructor subscribes each one to
            // reporter.UsageChanged, and that subscription holds a reference to it.
            DanteDirections.ForEach(
                direction => new AllocatedUsageFunction(reporter, direction));
        }
        private sealed class AllocatedUsageFunction : DualDomainUsageFunction
        {
            /// <summary>
            /// Null until the first send, so the first UpdateDisplay, called from Initialise,
            /// always sends, even a count of zero.
            /// </summary>
            private uint? lastSentValue;
            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter reporter, SignalFlows direction)
                : base("AllocatedUsage", direction, DisplayAs.Large5DigitIntWithColour, reporter)
            {
                Initialise();
            }
            protected override void UpdateDisplay()
            {
                uint chan = this.CurrentUsage.ChannelsInUse;
                if (lastSentValue.HasValue)
                {
                    uint c = lastSentValue.Value;
                    if (c == chan)
                    {
                        return;
                    }
                }
                // The uint count is cast to int for the event, so a count above int.MaxValue would
                // show as negative.
                SendToDisplays(new IntValueEventArgs((int)chan));
                lastSentValue = chan;
            }
        }
    }
}
