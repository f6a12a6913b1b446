/*
 * Maps MADI connectors onto consecutive TDM slot blocks for a sample rate. It connects as many
 * connectors as one Blacklight connection needs and disconnects the rest.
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
    internal class AssistantQueue : DomainTree
    {
        private readonly int connectedPortCount;
        private readonly ushort madiChannelCount;

        public AssistantQueue(SampleRate sampleRate)
        {
            madiChannelCount = sampleRate.MadiConnectionChannelCount();
            // This is the number of connectors needed to carry one Blacklight connection's
            // channels at this rate; integer division drops any remainder.
            connectedPortCount = sampleRate.BlacklightConnectionChannelCount() / madiChannelCount;
        }

        public override void OpenResourceAndReplacePage(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);
            MadiConnector[] connectorArray = connectors.ToArray();

            // Slots start at the first connector's Index times the per-connector channel count, so
            // with 64 channels and a first Index of 2 the first block begins at slot 128. First
            // throws if the sequence is empty.
            int slot = connectorArray.First().Index * madiChannelCount;
            foreach (MadiConnector connector in connectorArray.Take(connectedPortCount))
            {
                connector.ConfigureConnectionsToTdmSlots(madiChannelCount, slot);
                slot += madiChannelCount;
            }

            foreach (MadiConnector connector in connectorArray.Skip(connectedPortCount))
            {
                connector.DisconnectFromTdmSlots();
            }
        }
    }
}
