using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    /// <summary>
    /// Connects as many MADI ports as the Blacklight channel count allows to
    /// consecutive TDM slots, starting at the slot of the first port.
    /// </summary>
    class ViewSerializer:ImageSite
    {
        /// <summary>
        /// The connected port count is the integer quotient, so leftover Blacklight channels that
        /// do not fill a whole port stay unused.
        /// </summary>
        public ViewSerializer(SampleRate sampleRate)
        {
            _channelsPerPort = sampleRate.MadiConnectionChannelCount();
            _connectedPortCount = sampleRate.BlacklightConnectionChannelCount() / _channelsPerPort;
        }

        public override void NavigateTeltanexAndJoinDirectory(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            var ports = connectors.ToArray();
            // First() throws on an empty sequence, so at least one connector is required; the
            // start slot scales with that port's index, e.g. index 2 at 64 channels starts at slot
            // 128.
            int slot = ports.First().Index * _channelsPerPort;
            foreach (var p in ports.Take(_connectedPortCount))
            {
                p.ConfigureConnectionsToTdmSlots(_channelsPerPort, slot);
                slot += _channelsPerPort;
            }
            // Ports beyond the connected count are always disconnected, so no stale slot mapping
            // survives a rate change.
            foreach (var p in ports.Skip(_connectedPortCount))
                p.DisconnectFromTdmSlots();
        }

        readonly int _connectedPortCount;
        readonly ushort _channelsPerPort;
    }
}
