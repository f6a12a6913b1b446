/*
 * Reports whether MADI can serve as a sync source, exported through MEF. At construction it
 * collects the primary MADI port drivers of each port range controller on the imported buffer card
 * controller. It passes them to a monitor that then serves as the resource availability.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.Madi.GenericControl;

namespace Madi.GenericControl
{
    /// <summary>
    /// Shared creation gives one instance per container, so every importer sees the same monitor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesSyncSourceAvailability))]
    internal sealed class AssemblyLayoutConditionInfo : IProvidesSyncSourceAvailability
    {
        readonly MadiSyncSourcesMonitor wrapperSet;

        [ImportingConstructor]
        private AssemblyLayoutConditionInfo([Import]GlobalMadiBufferCardsController activeManager)
        {
            wrapperSet = new MadiSyncSourcesMonitor(activeManager.MadiPortRangeControllers
                                                                 .SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        public SyncSource            SyncSource           => SyncSource.Madi;
        /// <summary>
        /// Exposes the monitor as the availability source, keyed by int.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => wrapperSet;
    }
}
