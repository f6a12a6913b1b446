/*
 * Holds one bridge VTL address provider per Blacklight port and hands them out by port number. The
 * constructor sizes an array to the number of Blacklight port regulars. It places each
 * OutlineManagerConditionInfo at the index that AssignerRegularityHelper.ToIndex gives for its
 * port, so a lookup applies the same conversion to the requested port.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MemoryQueueConditionInfo : IProvidesBlacklightBridgeVtlAddresses
    {
        readonly OutlineManagerConditionInfo[] _blacklightBridgeVtlsAddressProviders;

        /// <summary>
        /// Initializes a new instance of the MemoryQueueConditionInfo class.
        /// </summary>
        [ImportingConstructor]
        public MemoryQueueConditionInfo(IProvidesLocalHost providesLocalHost)
        {
            // Checked before use because every provider built below reads the local host from it.
            PriroraAssert.Assert(providesLocalHost != null);
            _blacklightBridgeVtlsAddressProviders = new OutlineManagerConditionInfo[AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPorts)];
            foreach (var bppd in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPorts))
                _blacklightBridgeVtlsAddressProviders[AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPorts, bppd)] = new OutlineManagerConditionInfo(providesLocalHost, bppd);
        }

        public IProvidesBlacklightBridgeVtlsAddress GetBlacklightBridgeVtlsAddressProvider(int portNumber)
        {
            // Together the two asserts bound the converted index to the array, so a port outside
            // the Blacklight range fails them before the array is read.
            PriroraAssert.Assert(AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPorts, portNumber) >= 0);
            PriroraAssert.Assert(AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPorts, portNumber) < _blacklightBridgeVtlsAddressProviders.Length);
            return _blacklightBridgeVtlsAddressProviders[AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPorts, portNumber)];
        }
    }
}
