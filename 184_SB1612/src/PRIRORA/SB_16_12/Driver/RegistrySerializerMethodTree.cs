/*
 * Builds audio channels per slot, with MethodStackMethodTree inputs and DockingPaneTableMethodTree
 * outputs, each list made by the channel type's static DeletePaneAndPublishLine.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System.Collections.Generic;

    using SolraLor.Domains;

    using TempestDante.IODevice.Construction;

    internal sealed class RegistrySerializerMethodTree : AudioDeviceIOBuilder<MethodStackMethodTree, DockingPaneTableMethodTree>
    {
        protected override IEnumerable<MethodStackMethodTree> BuildInputChannels(Slot slot)
        {
            // The number of channels comes from the builder's InputCount here and from OutputCount
            // on the output side.
            return MethodStackMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
        }

        protected override IEnumerable<DockingPaneTableMethodTree> BuildOutputChannels(Slot slot)
        {
            return DockingPaneTableMethodTree.DeletePaneAndPublishLine(slot, this.OutputCount);
        }
    }
}
