/*
 * Shared console export that reports Blacklight as a sync source and answers availability queries
 * through a monitor over the primary port drivers. The monitor is built once, in the constructor,
 * and the same instance is returned on every read of ResourceAvailability.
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

    /// <summary>
    /// Provides source availability information to the console.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class LineTable : IProvidesSyncSourceAvailability
    {
        #region Fields

        /// <summary>
        /// Blacklight SyncSource Monitor instance private field to back ResourceAvailability property
        /// </summary>
        private readonly BlacklightSyncSourcesMonitor _blacklightPortDriversSyncSourceMonitor;

        #endregion Fields

        #region Constructors and Destructors

        [ImportingConstructor]
        private LineTable(BlacklightPortDriversManager blacklightPortDriversManager, GlobalBlacklightController globalBlacklightController)
        {
            // Only primary drivers are kept; secondary ones are filtered out by type, and the
            // array is a snapshot of the manager's drivers at construction.
            PrimaryBlacklightPortDriver[] primaryBlacklightPortDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

            _blacklightPortDriversSyncSourceMonitor = new BlacklightSyncSourcesMonitor(primaryBlacklightPortDrivers);
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Fixed value: this provider always identifies itself as the Blacklight source.
        /// </summary>
        public SyncSource SyncSource
        {
            get
            {
                return SyncSource.Blacklight;
            }
        }

        /// <summary>
        /// Exposing the sync source monitor of the primary Blacklight port drivers
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get
            {
                // Returns the monitor itself, typed as the availability interface keyed by int.
                return _blacklightPortDriversSyncSourceMonitor;
            }
        }

        #endregion Properties
    }
}
