/*
 * Connects every given MADI connector to TDM slots through the parameterless
 * ConfigureConnectionsToTdmSlots and leaves none disconnected. Unlike DatabaseToken and
 * ToolbarManager, it sets no slot count or start index itself.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

#endregion //Using Directives

namespace Blacklight
{
    internal class ServerStream : SolutionStack
    {
        public override void BatchBuildMenuItemAndSaveStream(
            IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);
            var connectors = madiConnectors.ToArray();
            foreach (var madiConnector in connectors)
                madiConnector.ConfigureConnectionsToTdmSlots();
        }
    }
}
