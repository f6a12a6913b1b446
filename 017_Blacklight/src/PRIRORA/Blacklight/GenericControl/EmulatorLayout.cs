using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Manages a Syncing resource based on all blacklight clock states
    /// and exposes a resource availability monitor interface.
    /// This is injected into any controller that desires sync sources.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EmulatorLayout : IProvidesSyncSourceAvailability
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">
        /// Manager of all Blacklight Port Drivers.
        /// </param>
        /// <param name="globalBlacklightController">
        /// The Global Blacklight Controller.
        /// </param>
        [ImportingConstructor]
        private EmulatorLayout(BlacklightPortDriversManager manager, GlobalBlacklightController globalBlacklightController)
        {
            //note: cache array for performance.
            PrimaryBlacklightPortDriver[] cardCacheList = manager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

            // The monitor receives a fixed array, so drivers added to the manager later are not
            // tracked.
            syncSourcesMonitor = new BlacklightSyncSourcesMonitor(cardCacheList);
        }

        #endregion

        #region IProvidesSyncSourceAvailability Implementation

        /// <summary>
        /// Gets the sync source that this resource availability monitor
        /// provides.
        /// </summary>
        public SyncSource SyncSource { get { return SyncSource.Blacklight; } }

        /// <summary>
        /// Gets the resource availability tracker.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get { return syncSourcesMonitor; }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The Blacklight Sync Source Monitor that manages a
        /// Blacklight Syncing resource based on a blacklight clock state.
        /// </summary>
        private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        #endregion
    }
}
