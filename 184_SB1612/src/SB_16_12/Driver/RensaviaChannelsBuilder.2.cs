/*
 * Builds the RENSAVIA audio I/O set, pairing PathManagerDirectoryManager inputs with
 * RegistryDictionaryDirectoryManager outputs. Each override hands the slot and the base builder's
 * count to that type's static SortToolboxAndReplaceDomain. Both channel types differ from those
 * used by the analogue builders.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_16_12.Driver.Construction;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Builds the RENSAVIA channels. The driver returns this from GetRensaviaChannelsBuilder, and the counts
    /// come from the base builder.
    /// </summary>
    internal sealed class RensaviaChannelsBuilder : AudioDeviceIOBuilder<PathManagerDirectoryManager, RegistryDictionaryDirectoryManager>
    {
        #region Constructors and destructors

        #region Methods


        protected override IEnumerable<PathManagerDirectoryManager> BuildInputChannels(Slot slot)
        {
            // The number of inputs requested is the base builder's InputCount.
            return PathManagerDirectoryManager.SortToolboxAndReplaceDomain(slot, InputCount);
        }

        protected override IEnumerable<RegistryDictionaryDirectoryManager> BuildOutputChannels(Slot slot)
        {
            // The number of outputs requested is the base builder's OutputCount.
            return RegistryDictionaryDirectoryManager.SortToolboxAndReplaceDomain(slot, OutputCount);
        }
        #endregion

        #endregion
    }
}
