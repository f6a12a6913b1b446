/*
 * Supplies the channel lists for one slot, with inputs as ProcessEditorSymbolSite and outputs as
 * ActionLayoutSymbolSite, each produced by that type's LoadBuilderAndSaveStream.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_16_12.Driver
{
    internal sealed class AlternateAudioChannelList : AudioDeviceIOBuilder<ProcessEditorSymbolSite, ActionLayoutSymbolSite>
    {
        protected override IEnumerable<ProcessEditorSymbolSite> BuildInputChannels(Slot slot)
        {
            // Passes 1 with the inherited InputCount; the output list below passes the same 1 with
            // OutputCount.
            return ProcessEditorSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount);
        }

        protected override IEnumerable<ActionLayoutSymbolSite> BuildOutputChannels(Slot slot)
        {
            return ActionLayoutSymbolSite.LoadBuilderAndSaveStream(slot, 1, OutputCount);
        }
    }
}
