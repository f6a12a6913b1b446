namespace LiveAudioServer {
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Provides a projected usage value for each Dante domain occupied by the parent LiveAudioServer device.  A projected
    ///     usage value is the number of channels that would be used on a Dante domain if the route currently being considered
    ///     were to be created.  There are multiple sources for these values which are all aggregated by the
    ///     AggregatedProjectedResourcesUsageReporter.
    /// </summary>
    [Export(typeof(WindowConverterActivityService))]
    internal sealed class ProjectedUsageReporting : WindowConverterActivityService {
        [ImportingConstructor]
        private ProjectedUsageReporting(AggregatedProjectedResourcesUsageReporter usageReporter) {
            DanteSignalFlows.ForEach(signalFlow => new ProjectedUsageFunction(usageReporter, signalFlow));
        }

        /// <summary>
        ///     A small assigner per Dante direction.  It provides the usage and maximum values for a particular Dante domain
        ///     based on the raw numbers from the associated AggregatedProjectedResourcesUsageReporter.  To minimize traffic, it
        ///     also throttles them from a usage perspective.
        /// </summary>
        private sealed class ProjectedUsageFunction : DualDomainUsageFunction {
            private uint? lastUsage;

            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter usageReporter, SignalFlows signalFlow)
                : base(name: "ProjectedUsage", signalFlow: signalFlow, displayAs: DisplayAs.VerticalBar, usageReporter: usageReporter) {
                this.InitialiseValue();
            }

            protected override void UpdateValue() {
                uint usage = this.CurrentBandwidthUsage.ChannelsInUse;
                // Only a change in the projected channel count is sent on to the displays.
                if (this.lastUsage.HasValue && this.lastUsage == usage) return;

                this.SendToDisplays(new IntValueEventArgs((int)usage));
                this.lastUsage = usage;
            }
        }
    }
}
