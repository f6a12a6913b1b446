/*
 * Produces the input and output channel lists per slot, with ImageSerializerMethodTree inputs and
 * CommandStreamMethodTree outputs, each made by the channel type's static
 * DeletePaneAndPublishLine.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System.Collections.Generic;

    using TempestDante.IODevice.Construction;

    using SolraLor.Domains;

    /// <summary>
    /// Builder for the RENSAVIA channels, returned by GetRensaviaChannelsBuilder.
    /// </summary>
    internal sealed class TreeNodeListMethodTree : AudioDeviceIOBuilder<ImageSerializerMethodTree, CommandStreamMethodTree>
    {
        protected override IEnumerable<ImageSerializerMethodTree> BuildInputChannels(Slot slot)
        {
            // The number of channels follows the builder's InputCount here and OutputCount below.
            return ImageSerializerMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
        }

        protected override IEnumerable<CommandStreamMethodTree> BuildOutputChannels(Slot slot)
        {
            return CommandStreamMethodTree.DeletePaneAndPublishLine(slot, this.OutputCount);
        }
    }
}
