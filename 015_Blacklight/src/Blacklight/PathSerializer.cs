namespace Blacklight
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.BulkIO;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Configures every MADI port with its default TDM slot connections.
    /// </summary>
    internal class PathSerializer : ServerService
    {
        public override void CheckServerAndExtractControl(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            // Every connector gets its default slot layout, with no channel-count limit applied.
            foreach (var madiConnector in madiConnectors.ToArray())
            {
                madiConnector.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
