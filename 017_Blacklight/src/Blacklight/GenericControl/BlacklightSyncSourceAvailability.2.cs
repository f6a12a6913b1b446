namespace Blacklight.GenericControl
{
	using System.ComponentModel.Composition;
	using PRIRORA.ConsoleIO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Blacklight;
	using PRIRORA.Blacklight.GenericControl;
	using PRIRORA.BulkIO;
	using System.Linq;

	/// <summary>Provides access to the sync source export for Blacklight.</summary>
	[Export(typeof(IProvidesSyncSourceAvailability))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class BlacklightSyncSourceAvailability : IProvidesSyncSourceAvailability
	{
		/// <summary>
		/// Built once per container because the part is shared, so every importer sees the same
		/// monitor.
		/// </summary>
		readonly BlacklightSyncSourcesMonitor availability;

		/// <summary>Constructs a new instance of the <see cref="BlacklightSyncSourceAvailability"/></summary>
		[ImportingConstructor]
		BlacklightSyncSourceAvailability(BlacklightPortDriversManager ioManager, GlobalBlacklightController controller)
		{
			// Only primary port drivers are monitored; secondary ports contribute no sync sources.
			var primaries = ioManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
			this.availability = new BlacklightSyncSourcesMonitor(primaries);
		}

		/// <summary>Gets the sync source provided by the current instance.</summary>
		/// <value>
		///  The sync source provided by the current instance.
		///  This property always returns <see cref="SyncSource.Blacklight" />.
		/// </value>
		public SyncSource SyncSource
		{
			get { return SyncSource.Blacklight; }
		}

		/// <summary>Gets an object that provides information about the availability of Blacklight sync sources.</summary>
		/// <value>An object that provides information about the availability of Blacklight sync sources.</value>
		public IProvidesResourceAvailability<int> ResourceAvailability
		{
			get { return this.availability; }
		}
	}
}
