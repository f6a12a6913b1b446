/*
 * Layout that connects every given MADI connector to TDM slots through the connector's
 * parameterless ConfigureConnectionsToTdmSlots. It disconnects nothing and does no slot arithmetic
 * of its own.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class QueueDesigner : SelectionHelper
    {
        public QueueDesigner()
        {
        }

        public override void SortDriveAndFindStore(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            foreach (var connection in connectors.ToArray())
            {
                connection.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
