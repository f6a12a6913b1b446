/*
 * Reports MADI sync source availability through MEF: the constructor collects the primary port
 * drivers of every port range controller and hands them to one monitor, which the availability
 * property then returns.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO.GenericControl;

namespace PRIRORA.Madi.GenericControl
{
    /// <summary>
    /// Shared policy means the container builds one instance, so all importers see the same
    /// monitor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class OutlineSettingsActivityQueue : IProvidesSyncSourceAvailability
    {
        #region Constructors

        [ImportingConstructor]
        private OutlineSettingsActivityQueue([Import]GlobalMadiBufferCardsController queryHeader)
        {
            // Only primary port drivers are passed on, flattened across all range controllers.
            this.currentKeywords = new MadiSyncSourcesMonitor(
                queryHeader.MadiPortRangeControllers.SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        #endregion Constructors

        #region Properties

        public SyncSource SyncSource => SyncSource.Madi;
        /// <summary>
        /// Returns the same monitor built in the constructor on every call.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => currentKeywords;
        #endregion Properties

        #region Fields

        private readonly MadiSyncSourcesMonitor currentKeywords;

        #endregion Fields
    }
}
