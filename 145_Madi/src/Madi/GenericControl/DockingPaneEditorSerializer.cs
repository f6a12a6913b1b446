/*
 * Publishes through MEF one shared provider for the internal sync source, whose resource
 * availability comes from a monitor over the primary MADI port drivers of the imported buffer
 * cards controller.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl
{
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DockingPaneEditorSerializer : IProvidesSyncSourceAvailability
    {
        readonly MadiSyncSourcesMonitor cancelAvailable;

        [ImportingConstructor]
        DockingPaneEditorSerializer([Import]GlobalMadiBufferCardsController parentUri)
        {
            // Flattens the primary drivers of each port range controller into one sequence, handed
            // to the monitor once at construction.
            cancelAvailable = new MadiSyncSourcesMonitor(parentUri.MadiPortRangeControllers
                    .SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        public SyncSource SyncSource => SyncSource.Internal;

        public IProvidesResourceAvailability<int> ResourceAvailability => cancelAvailable;

    }
}
