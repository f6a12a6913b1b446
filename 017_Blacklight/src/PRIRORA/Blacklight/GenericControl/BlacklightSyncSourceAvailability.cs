namespace PRIRORA.Blacklight.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Linq;

    using BulkIO;
    using ConsoleIO;
    using NetworkTypes;
    using UtilsLib;

    /// <summary>
    ///     Sync Source Availability for Blacklight Control Plugin
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class BlacklightSyncSourceAvailability : IProvidesSyncSourceAvailability
    {
        /// <summary>
        ///     tracks resource utilization for BL I(ADAT) sync
        /// </summary>
        private readonly BlacklightSyncSourcesMonitor m_BlacklightSyncSourcesMonitor;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="BlacklightSyncSourceAvailability"/>
        ///     class.
        /// </summary>
        /// <param name="blacklightPortDriversManager">
        ///     reference to Blacklight port drivers manager
        /// </param>
        /// <param name="blacklightControlPlugin">
        ///     Blacklight control plugin
        /// </param>
        [ImportingConstructor]
        // ReSharper disable once UnusedParameter.Local
        private BlacklightSyncSourceAvailability(
            BlacklightPortDriversManager blacklightPortDriversManager,
            GlobalBlacklightController blacklightControlPlugin)
        {
            // Only primary drivers take part in sync monitoring; secondary drivers are filtered
            // out by OfType.
            var blacklightPortDrivers =
                blacklightPortDriversManager
                    .AllBlacklightPortDrivers
                    .OfType<PrimaryBlacklightPortDriver>()
                    .ToArray();
            // The monitor is built once, over a snapshot array of drivers, so primary drivers
            // added later are not seen. The plugin parameter is unused and appears only as an
            // import, so MEF must compose the plugin before this part.
            m_BlacklightSyncSourcesMonitor =
                new BlacklightSyncSourcesMonitor(blacklightPortDrivers);
        }

        #region Implementation of IProvidesSyncSourceAvailability

        /// <summary>
        ///     Gets the sync source for Blacklight I (ADAT) .
        /// </summary>
        public SyncSource SyncSource
        {
            get
            {
                // This is fixed: this part always reports the Blacklight ADAT source.
                return SyncSource.BlacklightADAT;
            }
        }

        /// <summary>
        ///     Gets this source's resource availability.
        ///     key: sample rateV,
        ///     value: true is available.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get
            {
                return m_BlacklightSyncSourcesMonitor;
            }
        }

        #endregion
    }
}
