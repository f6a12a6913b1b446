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
    /// <seealso cref="AudioDeviceIOBuilder{StoreAttributeMethodTree,ControlListMethodTree}"/>
    internal sealed class SymbolInvokerMethodTree
        : AudioDeviceIOBuilder<StoreAttributeMethodTree, ControlListMethodTree>
    {
        /// <summary>
        /// Builds the input channels of the given slot.
        /// </summary>
        protected override IEnumerable<StoreAttributeMethodTree> BuildInputChannels(Slot slot)
        {
            // The count comes from the base builder. This builder uses StoreAttributeMethodTree
            // inputs and ControlListMethodTree outputs, a type pair that no other builder shown
            // here shares.
            return StoreAttributeMethodTree.DeletePaneAndPublishLine(slot, this.InputCount);
        }

        /// <summary>
        /// Builds the output channels of the given slot.
        /// </summary>
        protected override IEnumerable<ControlListMethodTree> BuildOutputChannels(Slot slot)
        {
            return ControlListMethodTree.DeletePaneAndPublishLine(slot, this.OutputCount);
        }

    }

}
