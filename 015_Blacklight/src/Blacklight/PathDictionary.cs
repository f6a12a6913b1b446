/*
 * TDM configuration that connects MADI connectors, 64 channels each, to a contiguous run of TDM
 * slots starting at blockIndex times the Blacklight connection channel count. Connectors beyond
 * channelCount / 64 are disconnected.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    internal class PathDictionary : FormProvider
    {
        private readonly ushort channelCount;

        private readonly int startSlot;

        private readonly int connectorCount;

        public PathDictionary(int blockIndex, SampleRate sampleRate) {
            channelCount = sampleRate.BlacklightConnectionChannelCount();
            startSlot = blockIndex * channelCount;
            // Integer division: with 128 channels and block 1, startSlot is 128, two connectors
            // get slots 128 and 192, and any remaining connectors are disconnected.
            connectorCount = (int)(this.channelCount / 64);
        }

        public override void OpenDomainAndClonePane(IEnumerable<MadiConnector> connectors) {
            PriroraAssert.Assert(connectors != null);
            MadiConnector[] connectorArray = connectors.ToArray();
            int slot = startSlot;
            foreach (MadiConnector connector in connectorArray.Take(connectorCount)) {
                connector.ConfigureConnectionsToTdmSlots(64, slot);
                slot += 64;
            }
            foreach (MadiConnector connector in connectorArray.Skip(connectorCount)) {
                connector.DisconnectFromTdmSlots();
            }
        }

        public override string ToString() {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", channelCount, startSlot, connectorCount);
        }
    }
}
