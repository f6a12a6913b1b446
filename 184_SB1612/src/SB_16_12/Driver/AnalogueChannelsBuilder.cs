/*
 * Builds an audio I/O set with TemplateManagerDirectoryManager inputs and
 * DockingPaneStackDirectoryManager outputs, passing the slot and the base builder's counts to each
 * type's static factory. The output side matches AlternateAnalogueChannelsBuilder, while the input
 * channel type differs.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class AnalogueChannelsBuilder : AudioDeviceIOBuilder<TemplateManagerDirectoryManager, DockingPaneStackDirectoryManager>
    {
        #region Constructors and destructors

        #region Methods


        protected override IEnumerable<TemplateManagerDirectoryManager> BuildInputChannels(Slot slot)
        {
            // The number of channels requested is the base builder's InputCount, so an InputCount
            // of zero asks the factory for no inputs.
            return TemplateManagerDirectoryManager.SortToolboxAndReplaceDomain(slot, InputCount);
        }

        protected override IEnumerable<DockingPaneStackDirectoryManager> BuildOutputChannels(Slot slot)
        {
            return DockingPaneStackDirectoryManager.SortToolboxAndReplaceDomain(slot, OutputCount);
        }
        #endregion

        #endregion
    }
}
