namespace Blacklight.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.ConsoleIO;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Shared creation policy means one instance, and so one sync source monitor, across all
    /// importers.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TreeNodeDesigner : IProvidesSyncSourceAvailability
    {
        /// <summary>
        /// Store for <see cref="ResourceAvailability"/>.
        /// </summary>
        private readonly BlacklightSyncSourcesMonitor resourceAvailability;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeDesigner"/> type.
        /// </summary>
        /// <param name="blacklightPortDriversManager">
        /// Used to query for all managed <see cref="PrimaryBlacklightPortDriver"/> instances.
        /// </param>
        /// <param name="globalBlacklightController">
        /// The <see cref="GlobalBlacklightController"/>.
        /// </param>
        [ImportingConstructor]
        private TreeNodeDesigner(
            BlacklightPortDriversManager blacklightPortDriversManager,
            GlobalBlacklightController globalBlacklightController)
        {
            // Only primary port drivers feed the sync source monitor; secondary drivers are
            // filtered out by the type check.
            var managedPrimaryBlacklightPortDrivers = blacklightPortDriversManager.AllBlacklightPortDrivers
                .OfType<PrimaryBlacklightPortDriver>()
                .ToArray();

            // The driver set is copied to an array once, so drivers added to the manager later are
            // not monitored.
            this.resourceAvailability = new BlacklightSyncSourcesMonitor(managedPrimaryBlacklightPortDrivers);
        }

        /// <see cref="IProvidesSyncSourceAvailability"/>
        public SyncSource SyncSource
        {
            get
            {
                // Always reports the Blacklight sync source; availability comes from the monitor
                // over the primary drivers.
                return SyncSource.Blacklight;
            }
        }

        /// <see cref="IProvidesSyncSourceAvailability"/>
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get
            {
                return this.resourceAvailability;
            }
        }
    }
}
