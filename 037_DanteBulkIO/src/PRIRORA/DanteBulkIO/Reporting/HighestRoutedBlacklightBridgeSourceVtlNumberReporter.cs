using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO.Reporting
{
    /// <summary>
    /// Provides the number of the highest routed source (i.e. output) VTL for a Blacklight Bridge, using a specified instance of a BlacklightBridgeVtlRoutesReporter.
    /// </summary>
    public class HighestRoutedBlacklightBridgeSourceVtlNumberReporter : HighestRoutedBlacklightBridgeVtlNumberReporter
    {
        /// <summary>
        /// Provides backing for the NumberOfHighestRoutedVtl property.
        /// </summary>
        private ushort? highestRoutedVtlNumberOrNull;

        /// <summary>
        /// Constructs a new HighestRoutedBlacklightBridgeSourceVtlNumberReporter instance.
        /// </summary>
        /// <param name="blacklightBridgeVtlRoutesReporter">provides the set of routed Blacklight Bridge VTLs from which the highest routed output VTL can be calculated.</param>
        public HighestRoutedBlacklightBridgeSourceVtlNumberReporter(BlacklightBridgeVtlRoutesReporter blacklightBridgeVtlRoutesReporter)
            : base(blacklightBridgeVtlRoutesReporter)
        {
            // Only output route changes trigger a recompute, so input routing never changes this
            // value.
            blacklightBridgeVtlRoutesReporter.OutputRoutesChanged += this.RoutesReporterRoutesChangedHandler;
        }

        /// <summary>
        /// The number of the highest routed VTL, or null if there are no routed VTLs in the Blacklight Bridge.
        /// </summary>
        public override ushort? NumberOfHighestRoutedVtl
        {
            get
            {
                return this.highestRoutedVtlNumberOrNull;
            }

            protected set
            {
                // Unchanged values, including null to null, raise no notification.
                if (this.highestRoutedVtlNumberOrNull == value)
                {
                    return;
                }

                this.highestRoutedVtlNumberOrNull = value;

                this.OnNumberOfHighestRoutedVtlChanged();
            }
        }

        /// <summary>
        /// Called to recompute the NumberOfHighestRoutedVtl.
        /// </summary>
        protected override void RefreshNumberOfHighestRoutedVtl()
        {
            // Builds a fresh set of routed output addresses from the route database each time it
            // is called.
            var blacklightBridgeVtlAddresses = this.BlacklightBridgeVtlRoutesReporter.AddressesOfRoutedBlacklightBridgeOutputVtls;
            this.NumberOfHighestRoutedVtl = this.CalculateNumberOfHighestRoutedBlacklightBridgeVtl(blacklightBridgeVtlAddresses);
        }
    }
}
