using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.ConsoleIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Provides the availability of the Blacklight connectors as sync sources.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PluginSite : IProvidesSyncSourceAvailability
    {
        #region Fields

        /// <summary>
        /// Provides information relating to Blacklight connectors' sync state.
        /// </summary>
        private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginSite"/> class.
        /// </summary>
        /// <param name="driversManager">A provider of Blacklight connectors.</param>
        /// <param name="globalController">Global state for the Blacklight GenericControl library.</param>
        [ImportingConstructor]
        private PluginSite(BlacklightPortDriversManager driversManager, GlobalBlacklightController globalController)
        {
            // Only primary port drivers are offered as sync sources; secondary drivers are
            // filtered out.
            var asPrimary = driversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

            // The monitor receives a snapshot array, so drivers added to the manager later are not
            // watched.
            syncSourcesMonitor = new BlacklightSyncSourcesMonitor(asPrimary);
        }

        #endregion

        #region Inspectors

        /// <summary>
        /// Gets the sync source provided by this object.
        /// </summary>
        /// <value>
        /// The sync source.
        /// </value>
        public SyncSource SyncSource { get { return SyncSource.Blacklight; } }

        /// <summary>
        /// Provides information relating to Blacklight connectors' sync source availability.
        /// </summary>
        public IProvidesResourceAvailability<Int32> ResourceAvailability { get { return syncSourcesMonitor; } }

        #endregion
    }
}
