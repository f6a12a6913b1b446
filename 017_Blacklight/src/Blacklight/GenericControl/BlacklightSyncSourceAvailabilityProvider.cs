/*
 * Shared MEF export that reports availability for the BlacklightMadi sync source. Its constructor
 * picks the primary drivers out of all Blacklight port drivers and builds a
 * BlacklightSyncSourcesMonitor over them. ResourceAvailability hands that monitor out.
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
    [Export(typeof(IProvidesSyncSourceAvailability)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor m_syncSourcesMonitor;

        [ImportingConstructor]
        private BlacklightSyncSourceAvailabilityProvider(BlacklightPortDriversManager blacklightPortDriversManager, GlobalBlacklightController globalBlacklightController)
        {
            // OfType drops secondary drivers, and ToArray fixes the monitored set at construction.
            var primaryBlacklightPortDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
            m_syncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryBlacklightPortDrivers);
        }

        public SyncSource SyncSource
        {
            get { return SyncSource.BlacklightMadi; }
        }

        // ReSharper disable once ConvertToAutoProperty
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            // Every caller gets the same monitor instance.
            get { return m_syncSourcesMonitor; }
        }
    }
}
