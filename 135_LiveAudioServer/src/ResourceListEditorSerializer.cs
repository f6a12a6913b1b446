/*
 * MEF part that creates one allocated-usage display function for each signal direction from the
 * aggregated allocated reporter. A nested builder carries the reporter and is called once for each
 * direction by FileContextEditorSerializer. Each function shows channels in use as a progress bar
 * ranging from zero to the maximum bandwidth, and it sends only when the count changes.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    [Export(typeof(QueueContextEditorSerializer))]
    internal sealed class ResourceListEditorSerializer : QueueContextEditorSerializer
    {
        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private ResourceListEditorSerializer(AggregatedAllocatedResourcesUsageReporter resourcesUsageReporter)
        {
            // The functions built by the callback are not stored; each is held through its
            // UsageChanged subscription on the reporter.
            var usageReportBuilder = new VectorLoaderEditorSerializer();
            usageReportBuilder.resourcesUsageReporter = resourcesUsageReporter;
            FileContextEditorSerializer.ReplaceBuilder(usageReportBuilder.ReplaceBuilder);
        }

        #region VectorLoaderEditorSerializer
        private sealed class VectorLoaderEditorSerializer
        {
        #pragma warning disable CS0649
            /// <summary>
            /// Must be assigned before the callback runs, because a null reporter fails the base
            /// constructor's assertion.
            /// </summary>
            public AggregatedAllocatedResourcesUsageReporter resourcesUsageReporter;
        #pragma warning restore 649

            public VectorLoaderEditorSerializer()
            {
                
            }

            internal void ReplaceBuilder(SignalFlows direction)
            {
                new ImageInvokerEditorSerializer(resourcesUsageReporter, direction);
            }
        }
        #endregion

        #region ImageInvokerEditorSerializer
        private sealed class ImageInvokerEditorSerializer : AssemblySetEditorSerializer
        {
            #region Globals
            private uint? lastChannelsInUse;
            #endregion

            public ImageInvokerEditorSerializer(AggregatedAllocatedResourcesUsageReporter aggregatedAllocatedResourcesUsageReporter,
                SignalFlows direction)
                : base("AllocatedUsage", direction, DisplayAs.Progressbar, aggregatedAllocatedResourcesUsageReporter)
            {
                HideToolbar();
            }

            /// <summary>
            /// The first call always sends because lastChannelsInUse starts null; after that, an
            /// unchanged count such as 16 followed by 16 sends nothing.
            /// </summary>
            protected override void ResolveAssistant()
            {
                uint resourcesInUse = ClearServer.ChannelsInUse;
                if (lastChannelsInUse.HasValue && lastChannelsInUse == resourcesInUse)
                    return;
                SendToDisplays(new IntValueEventArgs((int)resourcesInUse));
                lastChannelsInUse = resourcesInUse;
            }
        }
        #endregion
    }
}
