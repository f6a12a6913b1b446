/*
 * Builds a slot's channels by delegating. Inputs go to DockingPaneLoaderDirectoryManager for
 * InputCount channels and outputs to AspectInvokerDirectoryManager for OutputCount channels. Each
 * override only forwards the slot and the count.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class OutlineTableDirectoryManager : AudioDeviceIOBuilder<DockingPaneLoaderDirectoryManager, AspectInvokerDirectoryManager>
    {
        protected override IEnumerable<DockingPaneLoaderDirectoryManager> BuildInputChannels(Slot slot)
        {
            return DockingPaneLoaderDirectoryManager.SortToolboxAndReplaceDomain(slot, InputCount);
        }

        protected override IEnumerable<AspectInvokerDirectoryManager> BuildOutputChannels(Slot slot)
        {
            return AspectInvokerDirectoryManager.SortToolboxAndReplaceDomain(slot, OutputCount);
        }
    }
}
