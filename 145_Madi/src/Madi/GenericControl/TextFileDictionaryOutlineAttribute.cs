/*
 * Exported through MEF as one shared sync-source provider that pairs the Local sync source with a
 * monitor over the primary MADI port drivers of every port range controller.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.ConsoleIO;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl
{
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class TextFileDictionaryOutlineAttribute
        : IProvidesSyncSourceAvailability
    {
        [ImportingConstructor]
        TextFileDictionaryOutlineAttribute([Import] GlobalMadiBufferCardsController lockCache)
        {
            // SelectMany flattens each controller's primary drivers into a single sequence for the
            // monitor.
            lastLog = new MadiSyncSourcesMonitor(lockCache.MadiPortRangeControllers
                .SelectMany(controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        readonly MadiSyncSourcesMonitor lastLog;

        /// <summary>
        /// Constant, independent of the monitor's state.
        /// </summary>
        public SyncSource SyncSource { get
            { return SyncSource.Local;}
        }
        /// <summary>
        /// Returns the monitor built in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability
        { get
            {return lastLog;}
        }
    }
}
