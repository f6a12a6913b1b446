/*
 * Builds a slot's channels by passing the input count and the output count to static builders on
 * the input and output channel types, with no per-channel choice.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StoreTokenEditorSerializer : AudioDeviceIOBuilder<AssistantEditorSerializer, ViewHelperEditorSerializer>
    {
        public StoreTokenEditorSerializer() { }

        protected override IEnumerable<AssistantEditorSerializer> BuildInputChannels(Slot slot)
        {
            // The builder returns the whole input sequence, and this class adds no filtering or
            // ordering of its own.
            return AssistantEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, this.InputCount);
        }

        protected override IEnumerable<ViewHelperEditorSerializer> BuildOutputChannels(Slot slot)
        {
            return ViewHelperEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, this.OutputCount);
        }
    }
}
