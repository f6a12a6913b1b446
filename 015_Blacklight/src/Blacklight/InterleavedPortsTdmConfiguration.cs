/*
 * Asks every MADI connector in the non-null sequence to set up its own connections to TDM slots.
 */
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    using PRIRORA.BulkIO;

    class InterleavedPortsTdmConfiguration : TdmConfiguration
    {
        public InterleavedPortsTdmConfiguration()
            : base()
        {
        }

        public override void ConfigureMadiConnectors(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);
            // ToArray walks the input once and stores it before any connector is configured.
            foreach (var madiConnector in madiConnectors.ToArray())
            {
                madiConnector.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
