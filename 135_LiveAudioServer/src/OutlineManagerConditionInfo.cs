/*
 * Fixed VTL address of the Blacklight bridge for one port, built once from the local host ID, the
 * BlacklightBridge DSP app number and the port number.
 */
namespace LiveAudioServer
{
    using PRIRORA.DanteBulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    sealed class OutlineManagerConditionInfo : IProvidesBlacklightBridgeVtlsAddress
    {
        readonly Address _blacklightBridgeVtlsAddress;

        internal OutlineManagerConditionInfo(IProvidesLocalHost providesLocalHost, int broadcastPort)
        {
            // The range check guards the cast to ushort below, which would otherwise wrap, so
            // 65537 would become 1.
            PriroraAssert.Assert((broadcastPort >= 0) && (broadcastPort <= (int)ushort.MaxValue));

            _blacklightBridgeVtlsAddress = new Address(providesLocalHost.LocalHost.Address.HostID, (ushort)DspApp.BlacklightBridge, (ushort)broadcastPort);
        }
        
        public Address BlacklightBridgeVtlsAddress
        {
            get { return _blacklightBridgeVtlsAddress; }
        }
    }
}
