/*
 * Assigns TDM slots to MADI connectors for one slot index at a given sample rate. The blacklight
 * channel run is cut into blocks of 64 slots, one block per connector, and every connector beyond
 * those blocks is disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace Blacklight
{
    internal class ConditionSet : TreeNodeDesigner
    {
        private readonly ushort channelCount;
        private readonly int startSlot;
        private readonly int connectedPortCount;

        public ConditionSet(int slotIndex, SampleRate sampleRate)
        {
            channelCount = sampleRate.BlacklightConnectionChannelCount();
            // Slot indices are laid out in runs of channelCount, so slot index 2 with 128 channels
            // starts at slot 256.
            startSlot = slotIndex * channelCount;
            // Integer division, so fewer than 64 channels gives zero connected ports and every
            // connector is disconnected.
            connectedPortCount = channelCount / 64;
        }

        public override void AddIconAndDisconnectNetwork(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);
            var all = connectors.ToArray();
            int slot = startSlot;

            foreach (var connector in all.Take(connectedPortCount))
            {
                connector.ConfigureConnectionsToTdmSlots(64, slot);
                slot += 64;
            }

            foreach (var connector in all.Skip(connectedPortCount))
            {
                connector.DisconnectFromTdmSlots();
            }
        }

        public override string ToString() => $"TdmConfiguration [BL chan count: {channelCount}][start slot: {startSlot}][connected MADI ports: {connectedPortCount}]";
    }
}
