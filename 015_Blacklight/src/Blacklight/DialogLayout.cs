/*
 * TDM layout that maps one Blacklight port's channels onto its MADI connectors in fixed blocks of
 * 64 slots. The blocks start at the slot range owned by that port index, and connectors beyond
 * them are disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace Blacklight
{
    internal class DialogLayout : SelectionHelper
    {
        readonly ushort channelCount;
        readonly int startSlot;
        readonly int connectedPortCount;

        /// <summary>
        /// Example: if BlacklightConnectionChannelCount returns 128 for port index 2, startSlot is
        /// 256 and two connectors are used. Because the division is integer, a count below 64
        /// connects no connector.
        /// </summary>
        public DialogLayout(int portIndex, SampleRate sampleRate)
        {
            this.channelCount = sampleRate.BlacklightConnectionChannelCount();
            this.startSlot = portIndex * channelCount;
            this.connectedPortCount = channelCount / 64;
        }

        public override void SortDriveAndFindStore(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            MadiConnector[] players = connectors.ToArray();

            // The first connector gets slots from startSlot, the next from startSlot + 64, and so
            // on.
            int boundValue = startSlot;
            foreach (var connection in players.Take(connectedPortCount))
            {
                connection.ConfigureConnectionsToTdmSlots((ushort) 64, boundValue);
                boundValue += 64;
            }

            foreach (var connection in players.Skip(connectedPortCount))
            {
                connection.DisconnectFromTdmSlots();
            }
        }

        public override string ToString()
        {
            return $"TdmConfiguration [BL chan count: {channelCount}][start slot: {startSlot}][connected MADI ports: {connectedPortCount}]";
        }
    }
}
