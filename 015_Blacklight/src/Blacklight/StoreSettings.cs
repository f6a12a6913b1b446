using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Helper for configuring connection from BL device to network to all BL over MADI.
    /// </summary>
    internal class StoreSettings : MemoryTable
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="StoreSettings"/> class.
        /// </summary>
        public StoreSettings()
        {
        }
        #endregion

        #region IBlacklightPortDriverTdmConfiguration Members
        /// <inheritdoc/>
        public override void UncheckControlAndPublishAssistant(System.Collections.Generic.IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            // Every connector is configured with the default slot mapping, and none is
            // disconnected.
            foreach (MadiConnector driver in madiConnectors.ToArray())
            {
                driver.ConfigureConnectionsToTdmSlots();
            }
        }
        #endregion
    }
}
