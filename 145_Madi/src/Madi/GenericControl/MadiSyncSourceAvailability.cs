/*
 * Offers MADI as a sync source through MEF, reporting availability via one monitor built over the
 * primary MADI port drivers from every port range controller of the buffer cards controller.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl
{
	/// <summary>
	/// Shared creation gives one instance per container, so all importers see the same monitor.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesSyncSourceAvailability))]
	internal sealed class MadiSyncSourceAvailability : IProvidesSyncSourceAvailability
	{
		[ImportingConstructor]
		private MadiSyncSourceAvailability([Import] GlobalMadiBufferCardsController bufferCardsController)
		{
			syncSourcesMonitor = new PRIRORA.Madi.MadiSyncSourcesMonitor(bufferCardsController.MadiPortRangeControllers.SelectMany(rangeController => rangeController.MadiPortRangeDriver.PrimaryMadiPortDrivers));
		}
		public SyncSource SyncSource
		{
			get { return SyncSource.Madi; }
		}
		public PRIRORA.BulkIO.IProvidesResourceAvailability<int> ResourceAvailability
		{
			// Each call returns the monitor created in the constructor.
			get { return syncSourcesMonitor; }
		}

		private readonly PRIRORA.Madi.MadiSyncSourcesMonitor syncSourcesMonitor;
	}
}
