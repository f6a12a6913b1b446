/*
 * Builds a slot's audio channels. Inputs come from DeviceAttributeEditorSerializer and outputs
 * from AssistantInfoEditorSerializer, each given the slot plus InputCount or OutputCount from the
 * base builder.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Same shape as the primary builder; only the input and output channel types differ.
    /// </summary>
    sealed class SecondaryChannelIOBuilder : AudioDeviceIOBuilder<DeviceAttributeEditorSerializer, AssistantInfoEditorSerializer>
    {
        protected override IEnumerable<DeviceAttributeEditorSerializer> BuildInputChannels(Slot slot)
        {
            return DeviceAttributeEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, InputCount);
        }

        protected override IEnumerable<AssistantInfoEditorSerializer> BuildOutputChannels(Slot slot)
        {
            return AssistantInfoEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, OutputCount);
        }
    }
}
