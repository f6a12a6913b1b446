namespace LiveAudioServer {
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Provides a headroom value for each Dante domain occupied by the parent LiveAudioServer device.  A projected headroom
    ///     value is the number of available dual-domain streams (Dante channels) after taking the route currently being
    ///     considered into account.  There are multiple sources for these values which are all aggregated by the
    ///     AggregatedProjectedResourcesUsageReporter.
    /// </summary>
    [Export(typeof(WindowConverterActivityService))]
    internal sealed class ProjectedHeadroomReporting : WindowConverterActivityService {
        [ImportingConstructor]
        private ProjectedHeadroomReporting(AggregatedProjectedResourcesUsageReporter usageReporter) {
            // One function per Dante direction, each kept alive by its subscription to the
            // aggregated projected reporter.
            DanteSignalFlows.ForEach(signalFlow => new ProjectedHeadroomFunction(usageReporter, signalFlow));
        }

        /// <summary>
        ///     A small assigner per Dante direction.  It provides the headroom and maximum values for a particular Dante domain
        ///     based on the raw numbers from the associated AggregatedProjectedResourcesUsageReporter.  To minimize traffic, it
        ///     also throttles them from a headroom perspective.  Finally, it also fires a warning to the StatusBar if the
        ///     projected headroom drops from non-zero to zero
        /// </summary>
        private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction {
            /// <summary>
            /// Null until the first send, so the initial headroom is always pushed, even when it is
            /// zero.
            /// </summary>
            private uint? lastHeadroom;

            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage usageReporter, SignalFlows signalFlow)
                : base(name: "ProjectedHeadroom", signalFlow: signalFlow, displayAs: DisplayAs.VerticalBar, usageReporter: usageReporter) {
                this.InitialiseValue();
            }

            protected override void UpdateValue() {
                BandwidthUsage bandwidthUsage = this.CurrentBandwidthUsage;
                uint headroom = bandwidthUsage.Headroom;
                // Unchanged headroom returns early, which also stops the warning below from
                // repeating while headroom stays at zero.
                if (this.lastHeadroom.HasValue && this.lastHeadroom == headroom) return;

                this.SendToDisplays(new IntValueEventArgs((int)headroom));
                this.lastHeadroom = headroom;

                // Warns only on a change to zero while channels are in use, so a domain with zero
                // maximum and nothing routed does not raise the warning.
                if (headroom == 0 && bandwidthUsage.ChannelsInUse != 0) {
                    // Let the user know that they just used all of the streams available on the Dante side of the I/O card
                    PRIRORA.StatusBarLib.StatusBar.SendMessage(
                        new PRIRORA.NetworkTypes.WarningMsgEventArgs($"All Dante dual-domain {this.SignalFlowDescription} have now been used.")
                    );
                }
            }
        }
    }
}
