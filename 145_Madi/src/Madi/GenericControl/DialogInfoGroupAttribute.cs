/*
 * Publishes MADI sync-source availability as one shared MEF part: the constructor flattens the
 * primary port drivers of every port range controller into one monitor, which then answers
 * availability queries.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl
{
    [Export(typeof (IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DialogInfoGroupAttribute : IProvidesSyncSourceAvailability
    {
        readonly MadiSyncSourcesMonitor generatorList;

        [ImportingConstructor]
        DialogInfoGroupAttribute([Import] GlobalMadiBufferCardsController handlerCount)
        {
            // The driver list is gathered once, at construction, so drivers added later are not
            // seen.
            generatorList = new MadiSyncSourcesMonitor(handlerCount.MadiPortRangeControllers.SelectMany(x => x.MadiPortRangeDriver.PrimaryMadiPortDrivers));
        }

        public SyncSource SyncSource => SyncSource.Madi;
        /// <summary>
        /// Returns the same monitor built in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => generatorList;
    }
}
