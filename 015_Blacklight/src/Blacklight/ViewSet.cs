/*
 * A TDM configuration that gives one Blacklight stream its own slot range: stream N starts at N
 * times the stream's channel count. The leading ports, each taking 64 slots, are connected in
 * order, and the remaining connectors are disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class ViewSet : PageContext
    {
        private readonly ushort blacklightChannelCount;  // TDM channels in the BL stream at certain sample rate

        private readonly int startSlot;  // First TDM slot used by TDM configuration

        private readonly int madiPortCount;  // Number of MADI ports to configure

        public ViewSet(int streamIndex, SampleRate sampleRate)
        {
            this.blacklightChannelCount = sampleRate.BlacklightConnectionChannelCount();
            this.startSlot = streamIndex * (int)this.blacklightChannelCount;
            // Integer division drops a partial port. For example, 128 stream channels give 2
            // ports, and with streamIndex 1 those ports get slots starting at 128 and 192.
            this.madiPortCount = (int)(this.blacklightChannelCount / 64);
        }

        public override void DisconnectFunctionAndPublishLine(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            MadiConnector[] connectorArray = connectors.ToArray();
            int slot = this.startSlot;
            foreach (MadiConnector item in connectorArray.Take(this.madiPortCount))
            {
                item.ConfigureConnectionsToTdmSlots(64, slot);
                slot += 64;
            }

            foreach (MadiConnector item in connectorArray.Skip(this.madiPortCount))
            {
                item.DisconnectFromTdmSlots();
            }
        }

        /// <summary>
        /// This text appears in PackageStream's trace when the configuration is applied.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", this.blacklightChannelCount, this.startSlot, this.madiPortCount);
        }
    }
}
