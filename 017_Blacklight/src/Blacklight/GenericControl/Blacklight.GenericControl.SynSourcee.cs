/*
 * Exports the Blacklight sync-source availability as a single shared MEF part. It reports
 * SyncSource.Blacklight and exposes a monitor built over the primary port drivers only.
 */
namespace Blacklight.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO;
    using PRIRORA.ConsoleIO;
    using PRIRORA.NetworkTypes;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class BlacklightSyncSourceAvailability : IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        private BlacklightSyncSourceAvailability(BlacklightPortDriversManager portDriversManager, GlobalBlacklightController globalController)
        {
            // Secondary drivers are filtered out, and the array is taken once, so drivers added
            // later are not watched. Importing the global controller makes MEF construct it first,
            // and its constructor creates the drivers read here.
            PrimaryBlacklightPortDriver[] primaryPortDrivers = portDriversManager.AllBlacklightPortDrivers
                                                                                 .OfType<PrimaryBlacklightPortDriver>()
                                                                                 .ToArray();
            this.syncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryPortDrivers);
        }

        public SyncSource SyncSource
        {
            get { return SyncSource.Blacklight; }
        }

        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get { return this.syncSourcesMonitor; }
        }
    }
}
