/*
 * Reports MADI as a sync source and answers availability queries through one monitor, built when
 * the service is constructed, over the primary MADI port drivers of all port range controllers.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using System.ComponentModel.Composition;
using System.Linq;

namespace Madi.GenericControl
{
    /// <summary>
    /// With the shared creation policy, every importer receives the same instance and therefore the
    /// same monitor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class WindowScopeActivityService : IProvidesSyncSourceAvailability
    {
        private readonly MadiSyncSourcesMonitor containerInstance;

        [ImportingConstructor]
        private WindowScopeActivityService([Import]GlobalMadiBufferCardsController categoryHeader)
        {
            // Flattens each controller's primary MADI port drivers into one sequence and hands it
            // to the monitor.
            containerInstance = new MadiSyncSourcesMonitor(categoryHeader.MadiPortRangeControllers
                .SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        /// <summary>
        /// Gets the synchronize source provided by this service.
        /// </summary>
        /// <value>
        /// The type of the synchronize source.
        /// </value>
        public PRIRORA.NetworkTypes.SyncSource SyncSource => PRIRORA.NetworkTypes.SyncSource.MADI;

        /// <summary>
        /// Returns the monitor created in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => containerInstance;
    }
}
