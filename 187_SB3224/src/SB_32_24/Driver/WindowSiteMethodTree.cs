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
    /// <seealso cref="AudioDeviceIOBuilder{EmulatorServiceMethodTree,AddinHelperMethodTree}"/>
    internal sealed class WindowSiteMethodTree
        : AudioDeviceIOBuilder<EmulatorServiceMethodTree, AddinHelperMethodTree>
    {
        /// <summary>
        /// Builds the input channels of the given slot.
        /// </summary>
        protected override IEnumerable<EmulatorServiceMethodTree> BuildInputChannels(Slot slot)
        {
            // The count comes from the base builder and the slot is passed through unchanged. This
            // builder pairs EmulatorServiceMethodTree inputs with AddinHelperMethodTree outputs,
            // while EditorSettingsMethodTree uses DriveDictionaryMethodTree inputs with the same
            // output type.
            return EmulatorServiceMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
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
