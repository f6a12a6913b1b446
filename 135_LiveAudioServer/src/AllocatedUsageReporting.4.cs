namespace LiveAudioServer {
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Provides an allocated usage value for each Dante domain occupied by the parent LiveAudioServer device.  An
    ///     allocated usage value is the number of channels routed to a Dante domain.  These values are aggregated by the
    ///     AggregatedAllocatedResourcesUsageReporter.
    /// </summary>
    [Export(typeof(WindowConverterActivityService))]
    internal sealed class AllocatedUsageReporting : WindowConverterActivityService {
        [ImportingConstructor]
        private AllocatedUsageReporting(AggregatedAllocatedResourcesUsageReporter usageReporter) {
            // Constructing each function is enough to register it, because the constructor
            // subscribes to the reporter's UsageChanged event, so the instances need not be
            // stored.
            DanteSignalFlows.ForEach(signalFlow => new AllocatedUsageFunction(usageReporter, signalFlow));
        }

        /// <summary>
        ///     A small assigner per Dante direction.  It provides the usage and maximum values for a particular Dante domain
        ///     based on the raw numbers from the associated AggregatedAllocatedResourcesUsageReporter.  To minimize traffic, it
        ///     also throttles them from a usage perspective.
        /// </summary>
        private sealed class AllocatedUsageFunction : DualDomainUsageFunction {
            /// <summary>
            /// Null until the first send, so the first UpdateValue always reaches the displays even
            /// when the usage is zero.
            /// </summary>
            private uint? lastUsage;

            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter usageReporter, SignalFlows signalFlow)
                : base(name: "AllocatedUsage", signalFlow: signalFlow, displayAs: DisplayAs.VerticalBar, usageReporter: usageReporter) {
                this.InitialiseValue();
            }

            protected override void UpdateValue() {
                uint usage = this.CurrentBandwidthUsage.ChannelsInUse;
                // Skips the send when the channel count is unchanged, which keeps repeated
                // UsageChanged events from producing traffic.
                if (this.lastUsage.HasValue && this.lastUsage == usage) return;

                // The cast assumes ChannelsInUse fits in an int; larger uint values would show up
                // as negative.
                this.SendToDisplays(new IntValueEventArgs((int)usage));
                this.lastUsage = usage;
            }
        }
    }
}
