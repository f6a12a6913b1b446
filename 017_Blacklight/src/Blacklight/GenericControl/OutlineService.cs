/*
 * Exports one shared IProvidesSyncSourceAvailability for the Blacklight sync source. At
 * construction it takes the primary port drivers from the drivers manager and wraps them in a
 * sync-sources monitor. That monitor then serves as the resource-availability provider.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// The Shared policy means all importers receive this single instance and its one monitor.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OutlineService : IProvidesSyncSourceAvailability
    {
        readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        private OutlineService(BlacklightPortDriversManager driversManager, GlobalBlacklightController globalController)
        {
            // ToArray takes a snapshot, so the monitor watches only the primary drivers present
            // when this service is composed.
            var primaryBlacklightPortDrivers = driversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

            syncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryBlacklightPortDrivers);
        }

        public SyncSource SyncSource { get { return SyncSource.Blacklight; } }

        /// <summary>
        /// The monitor itself is returned, so callers see its live availability.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability { get { return syncSourcesMonitor; } }
    }
}
