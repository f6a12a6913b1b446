using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Maps DSP into MADI audio using all MADI ports concurrently.
    /// </summary>
    internal class CommandResolver : DriveEditor
    {
        /// <summary>
        /// Creates a new instance of <see cref="CommandResolver"/>.
        /// </summary>
        public CommandResolver()
        {
        }

        /// <summary>
        /// Disconnects and then reconnects 
        /// selected terminal channels of selcted MADI ports to/from 
        /// <see paramref="madiConnectors" />.
        /// </summary>
        /// <param name="madiConnectors">
        /// A collection of <see cref="MadiConnector"/>s.
        /// </param>
        public override void DisconnectImageAndReplaceBuilder(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            // Copied first so a lazy source is enumerated only once.
            foreach (var madiConnector in madiConnectors.ToArray())
            {
                madiConnector.ConfigureConnectionsToTdmSlots();
            }
        }
    }
}
