/*
 * Publishes Blacklight as a sync source through MEF. It is a shared part, so one instance serves
 * every importer. At construction it selects only the primary port drivers from the drivers
 * manager and builds a sync-sources monitor over them. The monitor itself is then returned as the
 * resource availability.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace Blacklight.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IProvidesSyncSourceAvailability))]
    // ReSharper disable once ClassNeverInstantiated.Local
    sealed class BlacklightSyncSourceAvailability: IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        private BlacklightSyncSourceAvailability(BlacklightPortDriversManager portDriversManager,
         GlobalBlacklightController globalBlacklightFunctionsController)
        {
            // OfType filters out secondary drivers. ToArray fixes the set at construction, so
            // drivers added to the manager later are not monitored.
            var primaryPortDrivers = portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
            syncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryPortDrivers);
        }

        public SyncSource SyncSource {
            // Constant: this provider always reports the Blacklight sync source.
            get { return SyncSource.Blacklight; }
        }

        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get { return syncSourcesMonitor; }
        }
    }
}
