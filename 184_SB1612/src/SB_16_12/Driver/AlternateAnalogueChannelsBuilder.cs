/*
 * Builds an audio I/O set whose inputs are PaneListDirectoryManager channels and whose outputs are
 * DockingPaneStackDirectoryManager channels. Each override passes the slot and a count inherited
 * from the base builder to that type's static SortToolboxAndReplaceDomain.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class AlternateAnalogueChannelsBuilder : AudioDeviceIOBuilder<PaneListDirectoryManager, DockingPaneStackDirectoryManager>
    {
        #region Constructors and destructors

        #region Methods

        protected override IEnumerable<PaneListDirectoryManager> BuildInputChannels(Slot slot)
        {
            // InputCount is not set in this class; it is read from the base builder.
            return PaneListDirectoryManager.SortToolboxAndReplaceDomain(slot, InputCount);
        }

        protected override IEnumerable<DockingPaneStackDirectoryManager> BuildOutputChannels(Slot slot)
        {
            return DockingPaneStackDirectoryManager.SortToolboxAndReplaceDomain(slot, OutputCount);
        }
        #endregion

        #endregion
    }
}
