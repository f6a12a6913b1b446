/*
 * Reports MADI sync-source availability by flattening the primary port drivers of all port range
 * controllers into one MadiSyncSourcesMonitor, built once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;

namespace Madi.GenericControl
{
    /// <summary>
    /// With the shared creation policy, MEF gives every importer this one instance and its single
    /// monitor.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MadiSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability
    {
        readonly MadiSyncSourcesMonitor syncSourcesMonitor;

        [ImportingConstructor]
        MadiSyncSourceAvailabilityProvider([Import] GlobalMadiBufferCardsController bufferCardsController)
        {
            var x = bufferCardsController.MadiPortRangeControllers;
            // The cast back to the concrete type cannot fail, since p was just created as a
            // MadiSyncSourcesMonitor.
            IProvidesResourceAvailability<Int32> p = new MadiSyncSourcesMonitor(x.SelectMany(GetPrimaryPortDrivers));
            syncSourcesMonitor = (MadiSyncSourcesMonitor)p;
        }

        public SyncSource SyncSource { get { return SyncSource.Madi; } }

        /// <summary>
        /// Returns the monitor built at construction, not a new one per call.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability { get { return syncSourcesMonitor; } }

        static IEnumerable<PrimaryMadiPortDriver> GetPrimaryPortDrivers(MadiPortRangeController portRangeController)
        {
            var x = portRangeController.MadiPortRangeDriver.PrimaryMadiPortDrivers;
            return x;
        }
    }
}
