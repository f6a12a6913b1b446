/*
 * TDM configuration for one Blacklight port. It connects MADI connectors in 64-channel blocks,
 * starting at the port's slot offset, until the port's Blacklight channels are covered, and
 * disconnects the rest. ToString reports the computed values for tracing.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class StreamScope : DomainTree
    {
        private readonly ushort blacklightChannelCount;
        private readonly int startSlot;
        private readonly int connectedPortCount;
        public StreamScope(int portIndex, SampleRate sampleRate)
        {
            blacklightChannelCount = sampleRate.BlacklightConnectionChannelCount();
            // Each port owns a block of blacklightChannelCount slots. With 128 channels, port 2
            // starts at slot 256 and uses two 64-channel connectors.
            startSlot = portIndex * blacklightChannelCount;
            // Integer division means a channel count below 64 connects no connector at all.
            connectedPortCount = blacklightChannelCount / 64;
        }

        public override void OpenResourceAndReplacePage(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);
            MadiConnector[] connectorArray = connectors.ToArray();

            int slot = startSlot;
            foreach (MadiConnector connector in connectorArray.Take(connectedPortCount))
            {
                connector.ConfigureConnectionsToTdmSlots(64, slot);
                slot += 64;
            }

            foreach (MadiConnector connector in connectorArray.Skip(connectedPortCount))
            {
                connector.DisconnectFromTdmSlots();
            }
        }

        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", (object) blacklightChannelCount, (object) startSlot, (object) connectedPortCount);
        }
    }
}
