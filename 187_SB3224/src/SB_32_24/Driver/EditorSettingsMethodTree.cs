using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{

    /// <summary>
    /// IODevice IO builder class.
    /// </summary>
    /// <seealso cref="AudioDeviceIOBuilder{DriveDictionaryMethodTree,AddinHelperMethodTree}"/>
    internal sealed class EditorSettingsMethodTree
        : AudioDeviceIOBuilder<DriveDictionaryMethodTree, AddinHelperMethodTree>
    {
        /// <summary>
        /// Builds the input channels of the given slot.
        /// </summary>
        protected override IEnumerable<DriveDictionaryMethodTree> BuildInputChannels(Slot slot)
        {
            // The count comes from the base builder. Inputs are DriveDictionaryMethodTree
            // channels, while outputs use the same AddinHelperMethodTree type as
            // WindowSiteMethodTree.
            return DriveDictionaryMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
        }

        /// <summary>
        /// Builds the output channels of the given slot.
        /// </summary>
        protected override IEnumerable<AddinHelperMethodTree> BuildOutputChannels(Slot slot)
        {
            return AddinHelperMethodTree.DeletePaneAndPublishLine(slot, this.OutputCount);
        }

    }

}
