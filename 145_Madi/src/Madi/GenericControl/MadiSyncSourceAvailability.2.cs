/*
 * Publishes, through MEF, one shared availability provider for the MADI receive sync source. At
 * construction it collects the primary port drivers of every port range controller from the buffer
 * cards controller and gives them to a single sync sources monitor, which then serves as the
 * resource availability.
 */
namespace Madi.GenericControl
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The shared policy gives one instance, and one monitor, per container.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MadiSyncSourceAvailability : IProvidesSyncSourceAvailability
    {
        [ImportingConstructor]
        MadiSyncSourceAvailability(
            [Import] GlobalMadiBufferCardsController bufferCardsController)
        {
            var rangeControllers = bufferCardsController.MadiPortRangeControllers;
            // SelectMany joins each range's primary drivers into one sequence for the monitor.
            this.syncSourcesMonitor = new PRIRORA.Madi.MadiSyncSourcesMonitor(rangeControllers.SelectMany(GetPrimaryPortDrivers));
        }

        public SyncSource SyncSource => SyncSource.MadiRx;

        /// <summary>
        /// The monitor object itself is returned, so callers query it directly.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => this.syncSourcesMonitor;

        readonly PRIRORA.Madi.MadiSyncSourcesMonitor syncSourcesMonitor;

        static System.Collections.Generic.IEnumerable<PrimaryMadiPortDriver> GetPrimaryPortDrivers(
            MadiPortRangeController rangeController)
            => rangeController.MadiPortRangeDriver.PrimaryMadiPortDrivers;
    }
}
