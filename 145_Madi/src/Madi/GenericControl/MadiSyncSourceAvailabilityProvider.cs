/*
 * Reports MADI sync-source availability as one shared MEF part, backed by a monitor built once
 * over the primary MADI port drivers.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl {
	[Export(typeof(IProvidesSyncSourceAvailability))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class MadiSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability {
		private readonly MadiSyncSourcesMonitor syncSourcesMonitor;

		[ImportingConstructor]
		MadiSyncSourceAvailabilityProvider([Import] GlobalMadiBufferCardsController controller)
		{
			// Flattens the primary port drivers of every port range controller into one sequence,
			// so a single monitor covers the ports of all ranges together.
			syncSourcesMonitor = new MadiSyncSourcesMonitor(controller.MadiPortRangeControllers.SelectMany((MadiPortRangeController range) => range.MadiPortRangeDriver.PrimaryMadiPortDrivers));
		}

		public SyncSource SyncSource => SyncSource.Madi;
		public IProvidesResourceAvailability<int> ResourceAvailability => syncSourcesMonitor;
	}
}
