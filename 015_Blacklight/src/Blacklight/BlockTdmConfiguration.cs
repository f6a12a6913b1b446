/*
 * Connects MADI connectors to consecutive TDM slot blocks for a sample rate. The constructor works
 * out channels per connector and how many whole connectors fit in the Blacklight channel count.
 * ConfigureMadiConnectors connects that many connectors in the order given and disconnects the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class BlockTdmConfiguration : TdmConfiguration
    {
        readonly int connectorCount;
        readonly UInt16 channelsPerConnector;

        public BlockTdmConfiguration(SampleRate sampleRate)
        {
            channelsPerConnector = sampleRate.MadiConnectionChannelCount();
            // Integer division, so any channels left over beyond whole connectors stay unused.
            connectorCount = sampleRate.BlacklightConnectionChannelCount() / channelsPerConnector;
        }

        public override void ConfigureMadiConnectors(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            var sortedMadiConnectors = madiConnectors.ToArray();

            // Slots start at the first connector's Index times the channel count; First throws on
            // an empty sequence.
            var tdmSlotIndex = sortedMadiConnectors.First().Index * channelsPerConnector;

            foreach (var madiConnector in
                sortedMadiConnectors.Take(connectorCount))
            {
                madiConnector.ConfigureConnectionsToTdmSlots(channelsPerConnector, tdmSlotIndex);
                tdmSlotIndex += channelsPerConnector;
            }

            foreach (var madiConnector in
                sortedMadiConnectors.Skip(connectorCount))
            {
                madiConnector.DisconnectFromTdmSlots();
            }
        }
    }
}
