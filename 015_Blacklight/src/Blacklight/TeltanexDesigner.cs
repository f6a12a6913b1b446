/*
 * Assigns TDM slots to MADI connectors in blocks of one MADI connection's channels, starting from
 * the first connector's own index. Connectors past the number that fit in one blacklight
 * connection are disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class TeltanexDesigner : TreeNodeDesigner
    {
        private readonly int portCount;
        private readonly ushort madiChannelCount;

        public TeltanexDesigner(SampleRate sampleRate)
        {
            madiChannelCount = sampleRate.MadiConnectionChannelCount();
            // For example, 128 blacklight channels at 64 per MADI connection gives two connected
            // ports.
            portCount = sampleRate.BlacklightConnectionChannelCount() / madiChannelCount;
        }

        public override void AddIconAndDisconnectNetwork(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);
            var all = connectors.ToArray();
            // First throws on an empty sequence. A first connector with Index 2 and 64 channels
            // starts at slot 128.
            int slot = all.First().Index * madiChannelCount;

            foreach (var connector in all.Take(portCount))
            {
                connector.ConfigureConnectionsToTdmSlots(madiChannelCount, slot);
                slot += madiChannelCount;
            }

            foreach (var connector in all.Skip(portCount))
            {
                connector.DisconnectFromTdmSlots();
            }
        }
    }
}
