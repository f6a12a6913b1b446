/*
 * Supplies the channel lists for one slot, with inputs as MemoryEditorSymbolSite and outputs as
 * MemoryCollectionSymbolSite, each produced by that type's LoadBuilderAndSaveStream.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_16_12.Driver
{
    internal sealed class ExtendedAudioChannelList : AudioDeviceIOBuilder<MemoryEditorSymbolSite, MemoryCollectionSymbolSite>
    {
        protected override IEnumerable<MemoryEditorSymbolSite> BuildInputChannels(Slot slot)
        {
            // Passes 1 with the inherited InputCount; the output list below passes the same 1 with
            // OutputCount.
            return MemoryEditorSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount);
        }

        protected override IEnumerable<MemoryCollectionSymbolSite> BuildOutputChannels(Slot slot)
        {
            return MemoryCollectionSymbolSite.LoadBuilderAndSaveStream(slot, 1, OutputCount);
        }
    }
}
