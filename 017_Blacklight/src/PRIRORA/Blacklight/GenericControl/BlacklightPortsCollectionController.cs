/*
 * Is the shared, MEF-exported provider of Blacklight sync source availability. On construction it
 * keeps only the primary drivers from the drivers manager and hands them to a
 * BlacklightSyncSourcesMonitor. That monitor is what ResourceAvailability returns, and SyncSource
 * is always Blacklight.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using AudioEngineLib;
    using BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;
    using ConsoleIO;
    using OptionsLib = Options.Options;

    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightPortsCollectionController : IProvidesSyncSourceAvailability
    {
        private readonly BlacklightSyncSourcesMonitor _blacklightSyncSourcesMonitor;

        [ImportingConstructor]
        private BlacklightPortsCollectionController(BlacklightPortDriversManager blacklightPortDriversManager, GlobalBlacklightController globalBlacklightController)
        {
            // OfType drops every driver that is not a PrimaryBlacklightPortDriver, so secondary
            // ports never take part in sync source monitoring.
            PrimaryBlacklightPortDriver[] primaryBlacklightDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
            _blacklightSyncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryBlacklightDrivers);
        }

        public SyncSource SyncSource { get { return SyncSource.Blacklight; } }
        public IProvidesResourceAvailability<int> ResourceAvailability { get { return _blacklightSyncSourcesMonitor; } }
    }
}
