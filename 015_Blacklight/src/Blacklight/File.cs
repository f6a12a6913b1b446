/*
 * A TDM configuration that connects the leading MADI connectors to consecutive TDM slot blocks
 * sized by the sample rate and disconnects every connector after them.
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
    internal class File : PageContext
    {
        private readonly int portCount; // MADI port count

        private readonly ushort channelsPerPort;  // TDM channels configured for each MADI port

        public File(SampleRate sampleRate)
        {
            this.channelsPerPort = sampleRate.MadiConnectionChannelCount();
            // Integer division gives the number of ports that fit in the stream; for example, 128
            // stream channels at 64 per port give 2. A per-port count of zero would throw
            // DivideByZeroException.
            this.portCount = sampleRate.BlacklightConnectionChannelCount() / (int)this.channelsPerPort;
        }

        public override void DisconnectFunctionAndPublishLine(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            MadiConnector[] connectorArray = connectors.ToArray();

            // Numbering starts at the first connector's Index times the block size and is
            // contiguous from there, so first Index 1 with 64 channels per port gives blocks at 64
            // and 128. First throws on an empty sequence.
            int num = connectorArray.First<MadiConnector>().Index * (int)this.channelsPerPort;

            foreach (MadiConnector item in connectorArray.Take(this.portCount))
            {
                item.ConfigureConnectionsToTdmSlots(this.channelsPerPort, num);
                num += (int)this.channelsPerPort;
            }

            foreach (MadiConnector item in connectorArray.Skip(this.portCount))
            {
                item.DisconnectFromTdmSlots();
            }
        }
    }
}
