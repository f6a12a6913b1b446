/*
 * Supplies the per-slot channel lists for a stagebox audio device. Inputs come from
 * DomainProviderOutlineAttribute.LoadAssistantAndReplacePage, given the slot, 1 and InputCount.
 * Outputs come from TextFileHelperOutlineAttribute.LoadAssistantAndReplacePage, given the slot and
 * OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class StageBoxAudioChannelsBuilder : AudioDeviceIOBuilder<DomainProviderOutlineAttribute, TextFileHelperOutlineAttribute>
    {
        protected override IEnumerable<DomainProviderOutlineAttribute> BuildInputChannels(Slot slot)
        {
            return DomainProviderOutlineAttribute.LoadAssistantAndReplacePage(slot, 1, InputCount);
        }

        protected override IEnumerable<TextFileHelperOutlineAttribute> BuildOutputChannels(Slot slot)
        {
            return TextFileHelperOutlineAttribute.LoadAssistantAndReplacePage(slot, OutputCount);
        }
    }
}
