/*
 * Connects MADI connectors to TDM slots in blocks of 64 channels. The index is multiplied by the
 * sample rate's Blacklight channel count to give the first slot of the run.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    /// <summary>
    /// Describes a TDM allocation that starts at an index-based slot and connects
    /// as many MADI ports as the Blacklight channel count allows.
    /// </summary>
    class OutlineToken:ImageSite
    {
        const ushort MadiChannelsPerPort = 64;

        public OutlineToken(int index, SampleRate sampleRate)
        {
            _channelCount = sampleRate.BlacklightConnectionChannelCount();
            // Each index owns one Blacklight channel count of slots; for example, a count of 128
            // and index 2 give start slot 256.
            _startSlot = index * _channelCount;

            // Integer division: a count of 128 connects two ports, and a count under 64 connects
            // none.
            _connectedPortCount = _channelCount / MadiChannelsPerPort;
        }

        public override void NavigateTeltanexAndJoinDirectory(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            var ports = connectors.ToArray();

            var slot = _startSlot;
            // If there are fewer ports than the connected count, the loop simply ends early; each
            // connected port takes the next 64 slots, so the example above gives slots 256 and
            // 320.
            foreach (var p in ports.Take(_connectedPortCount))
            {
                p.ConfigureConnectionsToTdmSlots(MadiChannelsPerPort, slot);
                slot += MadiChannelsPerPort;
            }
            foreach (var p in ports.Skip(_connectedPortCount))
                p.DisconnectFromTdmSlots();
        }

        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]",
                _channelCount, _startSlot, _connectedPortCount);
        }

        readonly ushort _channelCount;
        readonly int _startSlot;
        readonly int _connectedPortCount;
    }
}
