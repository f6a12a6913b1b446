/*
 * Supplies the input and output channel lists for one slot, with inputs as MethodTypeSymbolSite
 * and outputs as ActionLayoutSymbolSite, each produced by that type's LoadBuilderAndSaveStream.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_16_12.Driver
{
    internal sealed class AudioChannelList : AudioDeviceIOBuilder<MethodTypeSymbolSite, ActionLayoutSymbolSite>
    {
        protected override IEnumerable<MethodTypeSymbolSite> BuildInputChannels(Slot slot)
        {
            // Passes 1 with the inherited InputCount, the same pattern as the output list below.
            return MethodTypeSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount);
        }

        protected override IEnumerable<ActionLayoutSymbolSite> BuildOutputChannels(Slot slot)
        {
            return ActionLayoutSymbolSite.LoadBuilderAndSaveStream(slot, 1, OutputCount);
        }
    }
}
