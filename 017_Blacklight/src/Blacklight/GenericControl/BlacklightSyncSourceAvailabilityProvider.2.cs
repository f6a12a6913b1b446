/*
 * Publishes, through MEF, one shared availability source for the Blacklight0 sync source. On
 * construction it takes the driver manager's drivers and keeps only the primary ones. It hands
 * that array to a sync-sources monitor, which then serves as the ResourceAvailability value for
 * the life of the part.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor resourceAvailability;

        [ImportingConstructor]
        private BlacklightSyncSourceAvailabilityProvider(BlacklightPortDriversManager blacklightPortDriversManager, GlobalBlacklightController globalBlacklightController)
        {
            // ToArray fixes the driver set at composition time, and OfType drops every driver that
            // is not a PrimaryBlacklightPortDriver.
            PrimaryBlacklightPortDriver[] blacklightPortDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
            this.resourceAvailability = new BlacklightSyncSourcesMonitor(blacklightPortDrivers);
        }

        public SyncSource SyncSource { get { return SyncSource.Blacklight0; } }
        public IProvidesResourceAvailability<int> ResourceAvailability { get { return this.resourceAvailability; } }
    }
}
