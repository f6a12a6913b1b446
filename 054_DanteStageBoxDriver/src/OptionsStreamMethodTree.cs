using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;

/// <summary>A driver device io builder.</summary>
internal sealed class OptionsStreamMethodTree : AudioDeviceIOBuilder<SolutionConverterMethodTree, ConditionSerializerMethodTree>
    {
        /// <summary>
        /// Builds an enumerable of input channels based on the specified slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <returns>An enumerable of input channels.</returns>
        protected override IEnumerable<SolutionConverterMethodTree> BuildInputChannels(Slot slot)
        {
            // Creates InputCount input channels for the given slot. Output channels are built the
            // same way from OutputCount.
            return SolutionConverterMethodTree.DeletePaneAndPublishLine(slot, InputCount);
        }

        /// <summary>A collection of output channel.</summary>
        /// <param name="slot">The slot.</param>
        /// <returns>An enumerator that allows foreach to be used to process the built output channels in this collection.</returns>
        protected override IEnumerable<ConditionSerializerMethodTree> BuildOutputChannels(Slot slot)
        {
            return ConditionSerializerMethodTree.DeletePaneAndPublishLine(slot, OutputCount);
        }
    }
}
