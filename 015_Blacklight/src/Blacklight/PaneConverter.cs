/*
 * Connects every given MADI connector through the parameterless ConfigureConnectionsToTdmSlots
 * overload, so no slot count or start slot is chosen here and no port is disconnected.
 */
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    class PaneConverter:ImageSite
    {
        public PaneConverter()
        {
        }

        public override void NavigateTeltanexAndJoinDirectory(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);

            foreach (var p in connectors.ToArray())
                p.ConfigureConnectionsToTdmSlots();
        }
    }
}
