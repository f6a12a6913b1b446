using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi.GenericControl;

using System.Linq;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

#pragma warning disable CSE0002 // Use implicitly typed local

namespace Madi.GenericControl
{
    /// <summary>
    /// Reports the availability of the in-app sync source, monitored across the primary port drivers
    /// of all port range controllers.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))][PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivityManagerSymbolSite : IProvidesSyncSourceAvailability {

        /// <summary>
        /// Monitor of the primary port drivers, exposed as the resource availability.
        /// </summary>
        private readonly MadiSyncSourcesMonitor parentLock;

        /// <summary>
        /// MEF calls this private constructor once per container, since the part is shared, so
        /// every importer sees the same monitor. The controller's port range controllers are read
        /// only here, so controllers added later are not monitored.
        /// </summary>
        [ImportingConstructor]private ActivityManagerSymbolSite([Import] GlobalMadiBufferCardsController activeSession) {
            // SelectMany flattens the primary port drivers of every controller into one sequence;
            // secondary drivers are never included.
            parentLock = new MadiSyncSourcesMonitor(activeSession.MadiPortRangeControllers.SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        public SyncSource SyncSource => SyncSource.IN_APP;

        /// <summary>
        /// Always returns the same monitor instance built in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => parentLock;
    }
}
#pragma warning restore CSE0002 // Use implicitly typed local
