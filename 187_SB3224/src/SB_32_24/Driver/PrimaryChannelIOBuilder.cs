/*
 * Builds a slot's audio channels. Inputs come from StubProviderEditorSerializer and outputs from
 * ActivityTreeEditorSerializer, each given the slot plus the base class's InputCount or
 * OutputCount.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    sealed class PrimaryChannelIOBuilder : AudioDeviceIOBuilder<StubProviderEditorSerializer, ActivityTreeEditorSerializer>
    {
        protected override IEnumerable<StubProviderEditorSerializer> BuildInputChannels(Slot slot)
        {
            return StubProviderEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, InputCount);
        }

        protected override IEnumerable<ActivityTreeEditorSerializer> BuildOutputChannels(Slot slot)
        {
            return ActivityTreeEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, OutputCount);
        }
    }
}
