using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteBulkIO.Reporting
{
    /// <summary>
    /// Stores a BlacklightBridgeVtlRoutesReporter for each regularity.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVtlRoutesReporterCollection
    {
        /// <summary>
        /// Initializes a new BlacklightBridgeVtlRoutesReporterCollection instance.
        /// </summary>
        /// <param name="blacklightBridgeVtlsAddressesProvider">provides a set of Blacklight Bridge VTL addresses, indexed by regularity.</param>
        [ImportingConstructor]
        public BlacklightBridgeVtlRoutesReporterCollection(IProvidesBlacklightBridgeVtlAddresses blacklightBridgeVtlsAddressesProvider)
        {
            // The array length comes from the regular count, and each slot uses ToIndex, so the
            // two must agree or the store goes out of bounds.
            this.reporters = new BlacklightBridgeVtlRoutesReporter[AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBlacklightCard)];
            foreach (int danteRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                // The same index selects the address set from the provider and the reporter slot,
                // which keeps each reporter paired with its regular's addresses.
                int regularityIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBlacklightCard, danteRegular);
                this.reporters[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBlacklightCard, danteRegular)] =
                    new BlacklightBridgeVtlRoutesReporter(blacklightBridgeVtlsAddressesProvider[regularityIndex]);
            }
        }

        /// <summary>
        /// Provides access to the reporters indexed by regularity.
        /// </summary>
        /// <param name="index">may be an AssignerRegularity or a RegularityIndex.</param>
        /// <returns>the appropriate regularity reporter.</returns>
        public BlacklightBridgeVtlRoutesReporter this[int index]
        {
            get
            {
                // No bounds check is made; an index outside the regular range throws
                // IndexOutOfRangeException.
                return this.reporters[index];
            }
        }

        /// <summary>
        /// Stores one BlacklightBridgeVtlRoutesReporter for each regularity.
        /// Indexed by AssignerRegularityHelper.ToIndex(Regularity, regular).
        /// </summary>
        private readonly BlacklightBridgeVtlRoutesReporter[] reporters;
    }
}
