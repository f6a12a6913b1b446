/*
 * Supplies the input and output channel collections for a slot: each override passes the slot and
 * the builder's InputCount or OutputCount to the matching serializer type's
 * SaveEmulatorAndReplaceBuilder and returns that sequence unchanged.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class AudioChannelsBuilder : AudioDeviceIOBuilder<SolutionCollectionEditorSerializer, ActivityTreeEditorSerializer>
    {
        protected override IEnumerable<SolutionCollectionEditorSerializer> BuildInputChannels(Slot slot)
        {
            return SolutionCollectionEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, InputCount);
        }

        protected override IEnumerable<ActivityTreeEditorSerializer> BuildOutputChannels(Slot slot)
        {
            return ActivityTreeEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, OutputCount);
        }
    }
}
