/*
 * Builds audio channels per slot, with CommandTokenMethodTree inputs and the same
 * DockingPaneTableMethodTree outputs as RegistrySerializerMethodTree, each list made by the
 * channel type's static DeletePaneAndPublishLine.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System.Collections.Generic;

    using SolraLor.Domains;

    using TempestDante.IODevice.Construction;

    internal sealed class TreeNodeTokenMethodTree : AudioDeviceIOBuilder<CommandTokenMethodTree, DockingPaneTableMethodTree>
    {
        protected override IEnumerable<CommandTokenMethodTree> BuildInputChannels(Slot slot)
        {
            // Counts come from InputCount here and from OutputCount below.
            return CommandTokenMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
        }

        protected override IEnumerable<DockingPaneTableMethodTree> BuildOutputChannels(Slot slot)
        {
            return DockingPaneTableMethodTree.DeletePaneAndPublishLine(slot, this.OutputCount);
        }
    }
}
