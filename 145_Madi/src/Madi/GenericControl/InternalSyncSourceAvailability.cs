/*
 * Reports whether the internal sync source is available. MEF shares one instance, which builds a
 * sync-sources monitor over the primary MADI port drivers of every port range controller and
 * exposes that monitor as its resource availability.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using System.Linq;

namespace Madi.GenericControl
{
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class InternalSyncSourceAvailability : IProvidesSyncSourceAvailability
    {
        readonly PRIRORA.Madi.MadiSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        InternalSyncSourceAvailability([Import] GlobalMadiBufferCardsController bufferCardsController)
        {
            // Flattens the primary drivers of all controllers into one sequence; SelectMany is
            // deferred, so the drivers are read only when that sequence is enumerated.
            this.syncSourcesMonitor = new PRIRORA.Madi.MadiSyncSourcesMonitor(bufferCardsController.MadiPortRangeControllers.SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        /// <summary>
        /// Fixed value: this part only describes the internal source.
        /// </summary>
        public SyncSource SyncSource => SyncSource.Internal;
        public IProvidesResourceAvailability<int> ResourceAvailability => this.syncSourcesMonitor;
    }
}
