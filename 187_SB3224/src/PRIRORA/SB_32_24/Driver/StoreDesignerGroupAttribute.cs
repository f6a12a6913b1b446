using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Builder returned for the RENSAVIA channels, with AddinSettingsGroupAttribute inputs and
    /// MemoryStreamGroupAttribute outputs, sized by InputCount and OutputCount.
    /// </summary>
    internal sealed class StoreDesignerGroupAttribute : AudioDeviceIOBuilder<AddinSettingsGroupAttribute,
        MemoryStreamGroupAttribute>
    {
        protected override IEnumerable<AddinSettingsGroupAttribute> BuildInputChannels(Slot slot)
        {
            return AddinSettingsGroupAttribute.RegisterReferenceAndClearServer(slot, InputCount);
        }

        protected override IEnumerable<MemoryStreamGroupAttribute> BuildOutputChannels(Slot slot)
        {
            return MemoryStreamGroupAttribute.RegisterReferenceAndClearServer(slot, OutputCount);
        }
    }
}
