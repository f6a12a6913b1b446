/*
 * Shared MEF export that reports DigitalMadiBnc as its sync source and exposes sync-source
 * availability for the primary port drivers. The importing constructor takes those drivers from
 * the drivers manager and passes them to a BlacklightSyncSourcesMonitor, which the
 * ResourceAvailability property returns.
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
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SolutionService : IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor _pmaBlacklightSyncSourcesMonitor;

        [ImportingConstructor]
        private SolutionService(BlacklightPortDriversManager blacklightPortDriversManager,
                                GlobalBlacklightController globalBlacklightController)
        {
            // ToArray takes a snapshot, so drivers the manager gains after construction are not
            // monitored.
            var pmaBlacklightPortDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

            _pmaBlacklightSyncSourcesMonitor = new BlacklightSyncSourcesMonitor(pmaBlacklightPortDrivers);
        }

        public SyncSource SyncSource
        {
            get
            {
                return SyncSource.DigitalMadiBnc;
            }
        }

        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get
            {
                return _pmaBlacklightSyncSourcesMonitor;
            }
        }
    }
}
