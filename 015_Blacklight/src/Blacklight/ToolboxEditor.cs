/*
 * Wires the first connectors to consecutive 64-slot TDM blocks, starting at an offset derived from
 * an index, and disconnects the rest. The constructor fixes the block layout from the sample rate.
 * CheckServerAndExtractControl applies it to the connector array in order.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Configures MADI ports for DSP audio I/O to 64 channels.
    /// </summary>
    internal class ToolboxEditor : ServerService
    {
        private readonly int connectedPortCount;
        private readonly ushort blacklightChannelCount;
        private readonly int firstSlot;

        public ToolboxEditor(int index, SampleRate register)
        {
            blacklightChannelCount = register.BlacklightConnectionChannelCount();
            // Each index owns one Blacklight-channel-count range of slots. For example, index 2
            // with 128 channels starts at slot 256.
            firstSlot = index * blacklightChannelCount;
            // Integer division: 128 channels give two connected ports, and any remainder below 64
            // is dropped.
            connectedPortCount = blacklightChannelCount / 64;
        }

        public override void CheckServerAndExtractControl(IEnumerable<MadiConnector> snl)
        {
            PriroraAssert.Assert(snl != null);

            var madiConnectors = snl.ToArray();

            var startSlot = firstSlot;
            foreach (var madiConnector in madiConnectors.Take(connectedPortCount))
            {
                madiConnector.ConfigureConnectionsToTdmSlots(64, startSlot);
                startSlot += 64;
            }

            // Disconnect any other connections
            foreach (var madiConnector in madiConnectors.Skip(connectedPortCount))
            {
                madiConnector.DisconnectFromTdmSlots();
            }
        }

        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", blacklightChannelCount, firstSlot, connectedPortCount);
        }
    }
}
