/*
 * MEF part that creates one projected-headroom display function for each signal direction, fed by
 * the aggregated projected usage reporter. The nested builder holds the reporter, and
 * FileContextEditorSerializer calls it once for each direction. Each function hides its output,
 * sends headroom only when it changes, and posts a status-bar warning when headroom reaches zero
 * while channels are in use.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    [Export(typeof(QueueContextEditorSerializer))]
    internal sealed class DomainStackEditorSerializer : QueueContextEditorSerializer
    {
        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private DomainStackEditorSerializer(AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
        {
            // The functions are not stored here; each stays reachable through its UsageChanged
            // subscription on the reporter.
            var usageReportBuilder = new StoreSettingsEditorSerializer();
            usageReportBuilder.resourcesUsageReporter = resourcesUsageReporter;
            FileContextEditorSerializer.ReplaceBuilder(usageReportBuilder.ReplaceBuilder);
        }

        #region StoreSettingsEditorSerializer
        private sealed class StoreSettingsEditorSerializer
        {
        #pragma warning disable CS0649
            /// <summary>
            /// Assigned by the outer constructor before the callback runs; a null here would fail
            /// the base constructor's assertion.
            /// </summary>
            public AggregatedProjectedResourcesUsageReporter resourcesUsageReporter;
        #pragma warning restore 649

            public StoreSettingsEditorSerializer()
            {
            }

            internal void ReplaceBuilder(SignalFlows direction)
            {
                new SolutionContextEditorSerializer(resourcesUsageReporter, direction);
            }
        }
        #endregion

        #region SolutionContextEditorSerializer
        private sealed class SolutionContextEditorSerializer : AssemblySetEditorSerializer
        {
            #region Globals
            private uint? lastHeadroom;
            #endregion

            public SolutionContextEditorSerializer(IReportsDualDomainResourcesUsage resourcesUsageReporter,
                SignalFlows direction)
                : base("ProjectedHeadroom", direction, DisplayAs.Progressbar, resourcesUsageReporter)
            {
                HideToolbar();
            }

            /// <summary>
            /// The first call always sends because lastHeadroom starts null. The warning fires only
            /// on a change to zero: headroom falling from 4 to 0 with 60 channels in use warns
            /// once, while 0 with no channels in use never warns.
            /// </summary>
            protected override void ResolveAssistant()
            {
                BandwidthUsage bandwidthUsage = ClearServer;
                uint headroom = bandwidthUsage.Headroom;
                if (lastHeadroom.HasValue && lastHeadroom == headroom)
                    return;
                // Headroom is cast from uint to int for the integer display value.
                SendToDisplays(new IntValueEventArgs((int) headroom));
                lastHeadroom = headroom;

                if (headroom == 0 && bandwidthUsage.ChannelsInUse != 0)
                {
                    StatusBar.SendMessage(new WarningMsgEventArgs("All Dante dual-domain " + FreeMemory + " have now been used."));
                }
            }
        }
        #endregion
    }
}
