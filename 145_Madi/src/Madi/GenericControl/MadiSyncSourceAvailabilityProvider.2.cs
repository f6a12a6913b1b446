/*
 * Reports availability of the local MADI sync source as a single shared MEF export. The
 * constructor gathers every port range controller's primary port drivers into one monitor, which
 * serves as the int-keyed resource availability for the fixed LocalMadi source.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using System.Linq;

namespace Madi.GenericControl
{
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MadiSyncSourceAvailabilityProvider :
        IProvidesSyncSourceAvailability
    {
        private readonly MadiSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        private MadiSyncSourceAvailabilityProvider(
            [Import] GlobalMadiBufferCardsController bufferCardsController)
        {
            // SelectMany flattens each controller's primary drivers into one sequence, so no other
            // drivers are passed on.
            var madiPortDrivers = bufferCardsController.MadiPortRangeControllers
                .SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers);

            syncSourcesMonitor = new MadiSyncSourcesMonitor(madiPortDrivers);
        }


        public SyncSource SyncSource => SyncSource.LocalMadi;
        /// <summary>
        /// Every access returns the same monitor built in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => syncSourcesMonitor;
    }
}
