/*
 * TDM configuration that calls the parameterless ConfigureConnectionsToTdmSlots on every given
 * MADI connector and disconnects none.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class MenuItemManager : DomainTree
    {
        public MenuItemManager()
        {
        }

        public override void OpenResourceAndReplacePage(IEnumerable<MadiConnector> connectors)
        {
            PriroraAssert.Assert(connectors != null);
            // The sequence is materialised once before the connectors are configured.
            foreach (MadiConnector connector in connectors.ToArray())
            {
                connector.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
