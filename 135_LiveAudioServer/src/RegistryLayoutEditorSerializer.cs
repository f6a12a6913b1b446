/*
 * MEF part that creates one projected-usage display function for each signal direction from the
 * aggregated projected reporter. As with the headroom part, a nested builder carries the reporter
 * and FileContextEditorSerializer calls it once for each direction. Each function shows channels
 * in use as a progress bar ranging from zero to the maximum bandwidth, and it sends a value only
 * when the count changes.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [Export(typeof(QueueContextEditorSerializer))]
    internal sealed class RegistryLayoutEditorSerializer : QueueContextEditorSerializer
    {
        [ImportingConstructor]
        private RegistryLayoutEditorSerializer(AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
        {
            // The created functions are not kept here; their UsageChanged subscriptions keep them
            // reachable.
            var usageReportBuilder = new ImageSetEditorSerializer();
            usageReportBuilder.resourcesUsageReporter = resourcesUsageReporter;
            FileContextEditorSerializer.ReplaceBuilder(usageReportBuilder.ReplaceBuilder);
        }

        #region ImageSetEditorSerializer
        private sealed class ImageSetEditorSerializer
        {
#pragma warning disable CS0649
            /// <summary>
            /// Set by the outer constructor before the callback runs; the base constructor asserts
            /// that it is not null.
            /// </summary>
            public AggregatedProjectedResourcesUsageReporter resourcesUsageReporter;
#pragma warning restore 649

            public ImageSetEditorSerializer()
            {
            }

            internal void ReplaceBuilder(SignalFlows direction)
            {
                new ActivitySettingsEditorSerializer(resourcesUsageReporter, direction);
            }
        }
        #endregion

        #region ActivitySettingsEditorSerializer
        private sealed class ActivitySettingsEditorSerializer : AssemblySetEditorSerializer
        {
            #region Globals
            private uint? lastChannelsInUse;
            #endregion

            public ActivitySettingsEditorSerializer(AggregatedProjectedResourcesUsageReporter aggregatedProjectedResourcesUsageReporter,
                SignalFlows direction)
                : base("ProjectedUsage", direction, DisplayAs.Progressbar, aggregatedProjectedResourcesUsageReporter)
            {
                HideToolbar();
            }

            /// <summary>
            /// lastChannelsInUse starts null, so the first call always sends; later calls send only
            /// when the count differs, e.g. from 32 to 48.
            /// </summary>
            protected override void ResolveAssistant()
            {
                uint resourcesInUse = ClearServer.ChannelsInUse;
                if (lastChannelsInUse.HasValue && lastChannelsInUse == resourcesInUse)
                    return;
                SendToDisplays(new IntValueEventArgs((int) resourcesInUse));
                lastChannelsInUse = resourcesInUse;
            }
        }
        #endregion
    }
}
