/*
 * TDM layout that gives each MADI connector a block of channelsPerPort slots, with the first block
 * starting at the first connector's own Index times channelsPerPort. Only as many connectors as
 * fit in the Blacklight channel count are connected, and the rest are disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace Blacklight
{
    internal class MemoryLayout : SelectionHelper
    {
        readonly int connectedPortCount;
        private readonly ushort channelsPerPort;

        public MemoryLayout(SampleRate sampleRate)
        {
            this.channelsPerPort = sampleRate.MadiConnectionChannelCount();
            // Integer division: for example, 128 Blacklight channels over 64 per port gives 2
            // connected ports, and any remainder is dropped.
            connectedPortCount = sampleRate.BlacklightConnectionChannelCount() / channelsPerPort;
        }

        public override void SortDriveAndFindStore(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            MadiConnector[] players = connectors.ToArray();

            // First() needs at least one connector, and an empty sequence throws
            // InvalidOperationException.
            int boundValue = players.First().Index * channelsPerPort;
            foreach (var connection in players.Take(connectedPortCount))
            {
                connection.ConfigureConnectionsToTdmSlots(channelsPerPort, boundValue);
                boundValue += channelsPerPort;
            }

            foreach (var connection in players.Skip(connectedPortCount))
            {
                connection.DisconnectFromTdmSlots();
            }
        }
    }
}
