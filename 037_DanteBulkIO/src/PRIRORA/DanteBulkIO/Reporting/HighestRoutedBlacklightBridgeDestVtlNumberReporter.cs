using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO.Reporting
{
    /// <summary>
    /// Provides the number of the highest routed destination (i.e. input) VTL for a Blacklight Bridge, using a specified instance of a BlacklightBridgeVtlRoutesReporter.
    /// </summary>
    public class HighestRoutedBlacklightBridgeDestVtlNumberReporter : HighestRoutedBlacklightBridgeVtlNumberReporter
    {
        /// <summary>
        /// Provides backing for the NumberOfHighestRoutedVtl property.
        /// </summary>
        private ushort? highestRoutedVtlNumberOrNull;

        /// <summary>
        /// Constructs a new HighestRoutedBlacklightBridgeDestVtlNumberReporter instance.
        /// </summary>
        /// <param name="blacklightBridgeVtlRoutesReporter">provides the set of routed Blacklight Bridge VTLs from which the highest routed input VTL can be calculated.</param>
        public HighestRoutedBlacklightBridgeDestVtlNumberReporter(BlacklightBridgeVtlRoutesReporter blacklightBridgeVtlRoutesReporter)
            : base(blacklightBridgeVtlRoutesReporter)
        {
            // Only input route changes trigger a recompute, so output routing never changes this
            // value.
            blacklightBridgeVtlRoutesReporter.InputRoutesChanged += this.RoutesReporterRoutesChangedHandler;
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
            // Builds a fresh set of routed input addresses from the route database each time it is
            // called.
            var blacklightBridgeVtlAddreses = this.BlacklightBridgeVtlRoutesReporter.AddressesOfRoutedBlacklightBridgeInputVtls;
            this.NumberOfHighestRoutedVtl = this.CalculateNumberOfHighestRoutedBlacklightBridgeVtl(blacklightBridgeVtlAddreses);
        }
    }
}
