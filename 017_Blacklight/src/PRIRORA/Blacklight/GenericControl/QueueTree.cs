/*
 * Tells the composition container that optical sync is available and exports one shared instance.
 * At construction it takes the primary drivers from the drivers manager and hands them to a
 * sync-source monitor. The ResourceAvailability property returns that monitor.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// SyncSource availability provider.
	/// </summary>
	[Export(typeof(IProvidesSyncSourceAvailability)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class QueueTree : IProvidesSyncSourceAvailability
	{
		/// <summary>
		/// The composition container calls this private constructor. The drivers are copied into an
		/// array once, so drivers added to the manager later are not monitored.
		/// </summary>
		[ImportingConstructor]
		private QueueTree(BlacklightPortDriversManager primaryBlacklightPortDriversManager, GlobalBlacklightController globalBlacklightController)
		{
			var primaryBlacklightPortDrivers = primaryBlacklightPortDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

			m_blacklightSyncSourcesAvailability = new BlacklightSyncSourcesMonitor(primaryBlacklightPortDrivers);
		}

		public SyncSource SyncSource
		{
			get
			{
				// The source is fixed, and the availability property is what varies.
				return SyncSource.Optical;
			}
		}

		public IProvidesResourceAvailability<int> ResourceAvailability
		{
			get
			{
				return m_blacklightSyncSourcesAvailability;
			}
		}

		#region Private Members

		private readonly BlacklightSyncSourcesMonitor m_blacklightSyncSourcesAvailability;

		#endregion
	}
}
