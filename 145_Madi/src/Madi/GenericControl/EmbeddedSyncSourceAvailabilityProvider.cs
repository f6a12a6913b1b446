/*
 * Exposes the availability of the embedded sync source to MEF as an
 * IProvidesSyncSourceAvailability. At construction it gathers the primary port drivers of every
 * port range controller from the imported buffer cards controller. It passes them to one
 * MadiSyncSourcesMonitor, which is then returned as the resource availability.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Madi.GenericControl 
{
    /// <summary>
    /// With the shared creation policy, MEF creates one instance per container, so the monitor is
    /// built only once.
    /// </summary>
    [Export(typeof (IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EmbeddedSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability 
    {
        private readonly MadiSyncSourcesMonitor syncSourcesMonitor;

        /// <summary>
        /// Set from GetPrimaryPortDrivers by the first constructor call and reused by later
        /// instances.
        /// </summary>
        private static System.Func<MadiPortRangeController, IEnumerable<PrimaryMadiPortDriver>> primaryPortDriversSelector;

        [ImportingConstructor]
        private EmbeddedSyncSourceAvailabilityProvider(
            [Import] GlobalMadiBufferCardsController bufferCardsController
            ) 
        {
            MadiPortRangeController[] portRangeControllers = bufferCardsController.MadiPortRangeControllers;
            if (primaryPortDriversSelector == null)
            {
                primaryPortDriversSelector = GetPrimaryPortDrivers;
            }
            // SelectMany flattens each controller's drivers into one sequence; with no
            // controllers, the monitor gets an empty sequence.
            syncSourcesMonitor = new MadiSyncSourcesMonitor(portRangeControllers.SelectMany(primaryPortDriversSelector));
        }

        public SyncSource SyncSource 
        {
            get { return SyncSource.Embedded; }
        }

        public IProvidesResourceAvailability<int> ResourceAvailability 
        {
            get { return syncSourcesMonitor; }
        }

        private static IEnumerable<PrimaryMadiPortDriver> GetPrimaryPortDrivers(MadiPortRangeController portRangeController)
        {
            return portRangeController.MadiPortRangeDriver.PrimaryMadiPortDrivers;
        }
    }
}
