/*
 * A TDM configuration that connects every given MADI connector to its TDM slots through the
 * connector's parameterless setting and disconnects none.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class QueueToken : PageContext
    {
        public QueueToken()
        {
        }

        public override void DisconnectFunctionAndPublishLine(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            MadiConnector[] array = connectors.ToArray<MadiConnector>();
            foreach (MadiConnector madiConnector in array)
            {
                // Unlike the other configurations, this call passes no channel count or start
                // slot.
                madiConnector.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
