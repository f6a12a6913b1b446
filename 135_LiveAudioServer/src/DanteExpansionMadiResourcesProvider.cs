/*
 * MEF exports one shared provider of the MADI resources used by the Dante Expansion MADI driver.
 * The I/O range is built once, from a fixed set of port IDs and the console sample-rate status.
 * The properties read from that range or from a shared Dante sample-rate status.
 */
using AudioEngine;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.ConsoleIO;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesDanteExpansionMadiResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionMadiResourcesProvider : IProvidesDanteExpansionMadiResources
    {
        [ImportingConstructor]
        private DanteExpansionMadiResourcesProvider(ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            // The range is created once per shared instance and reused by every caller of
            // MadiIoRange and MadiConnector.
            madiIoRange = new MadiIoRange(MadiPortIds, consoleSampleRateStatus);
        }

        /// <summary>
        /// ToArray takes the port IDs once at type initialization, so later changes to the source
        /// sequence are not seen.
        /// </summary>
        private static readonly int[] MadiPortIds = GroupToken.ChangeDatabase.ToArray();

        /// <summary>
        /// Gives access to the MADI I/O range for the Live Dante Expansion Madi driver instance.
        /// </summary>
        public MadiIoRange MadiIoRange
        {
            get
            {
                return madiIoRange;
            }
        }

        public MadiConnector MadiConnector
        {
            get
            {
                // Returns the type's default value when the range has no connectors.
                return madiIoRange.MadiConnectors.FirstOrDefault();
            }
        }

        public IODevice.PathTreeRegistryTree DanteSampleRateStatus
        {
            get
            {
                return GroupToken.DisableDrive.PrintLine;
            }
        }

        private readonly MadiIoRange madiIoRange;
    }
}
