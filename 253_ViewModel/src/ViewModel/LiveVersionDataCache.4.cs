/*
 * Collects software and firmware version lists for a live console and writes them into a version
 * table. The constructor adds an operating system entry when running on Windows Embedded. It then
 * subscribes to version reports from the two internal IO units, from every bulk IO port on the
 * MADI buffer cards, and from the ports of the first two Blacklight entries, reserving one null
 * slot per port. Port handlers store each changed list in its slot under the inherited Lock and
 * raise OnDataChanged outside it. AddToTable reads the fixed component lists and all port slots
 * under the same lock.
 */
#region Using Directives

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

#endregion

namespace ViewModel
{
	sealed class LiveVersionDataCache : ConsoleVersionDataCache
	{
		#region Constructors

		public LiveVersionDataCache()
		{
			// Runs after the field initializers, so the WindowsEmbedded key already exists. The
			// entry is added only on Windows Embedded.
			AddOperatingSystemVersion();

			LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
			LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;

			// One null placeholder per port keeps list positions aligned with the index each
			// handler computes, so handlers assign by index instead of appending.
			foreach (var bulkIOPortViewModel in MadiBufferCardViewModel.All.SelectMany(c => c.BulkIOPorts))
			{
				bulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
				externalIOVersions.Add(null);
			}

			// Ports of the first and second Blacklight view models get separate handlers and
			// lists, each indexed by ControlId.Index alone.
			foreach (var bulkIOPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
			{
				bulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight1IOVersionsReceived;
				blacklight1IOVersions.Add(null);
			}

			foreach (var bulkIOPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
			{
				bulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight2IOVersionsReceived;
				blacklight2IOVersions.Add(null);
			}
		}

		#endregion

		#region Properties

		private bool allowUpdateOfRemoteComponents;
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

		protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
		{
			get { return uniqueComponentVersions; }
		}

		#endregion

		#region Methods

		private void AddOperatingSystemVersion()
		{
			if (ProcessUtil.IsRunningOnWindowsEmbedded)
			{
				var op = ProcessUtil.WindowsEmbeddedVersion(traceSource);
				var os = new VersionData("Operating System", op, op, "Up to date", false, 0, 0, 0);
				UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { os };
			}
		}

		public bool AllowUpdateOfRemoteComponents
		{
			get { return allowUpdateOfRemoteComponents; }
			set
			{
				// Only a real change raises OnDataChanged, because the flag decides whether remote
				// IO rows are marked updatable in AddToTable.
				if (value != allowUpdateOfRemoteComponents)
				{
					allowUpdateOfRemoteComponents = value;
					OnDataChanged();
				}
			}
		}

		#region Private

		/// <summary>
		/// Each fixed component starts with an empty list, and the two backup DSP keys are added
		/// only when redundant DSP is supported. Field initializers run before any constructor
		/// body, and the static noComponents is set before any instance exists, so both are ready
		/// when used here.
		/// </summary>
		private readonly Dictionary<VersionedComponent, List<VersionData>> uniqueComponentVersions = (from n in new[]
		{
			VersionedComponent.WindowsEmbedded,
			VersionedComponent.ControlSoftware,
			VersionedComponent.MainDspSoftware,
			VersionedComponent.MainDsp020CardFirmware,
			VersionedComponent.InternalA,
			VersionedComponent.InternalB,
			VersionedComponent.External051Card1Firmware,
			VersionedComponent.External051Card2Firmware,
			VersionedComponent.External051Card3Firmware,
			VersionedComponent.External051Card4Firmware,
			VersionedComponent.SyncCardFirmware,
			VersionedComponent.SyncCardCoreFirmware,
			VersionedComponent.TileFirmware,
			VersionedComponent.Internal051Card1Firmware,
			VersionedComponent.Internal051Card2Firmware,
			VersionedComponent.External151Card1Firmware,
			VersionedComponent.External151Card2Firmware
		}.Concat(Options.Options.SupportsRedundantDsp ? new[]
		{
			VersionedComponent.BackupDspSoftware,
			VersionedComponent.BackupDsp020CardFirmware
		} : noComponents) select n).ToDictionary(c => c, c => new List<VersionData>());

		private static readonly VersionedComponent[] noComponents = new VersionedComponent[0];

		private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e)
		{
			ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
		}

		private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e)
		{
			ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
		}

		private void OnExternalIOVersionsReceived(object sender, VersionListValueEventArgs e)
		{
			// Senders of other types are ignored. Each Regular is treated as a block of four
			// slots: Regular 2 with Index 3 gives (2-1)*4 + (3-1) = 6.
			if (!(sender is VersionListAssignerControlViewModel)) return;
			var index = (((AssignerControlViewModel)sender).ControlId.Regular - 1) * 4 + (((AssignerControlViewModel)sender).ControlId.Index - 1);
			var list = e.Versions;

			lock (Lock)
			{
				// An unchanged list returns inside the lock, so a repeated report causes neither a
				// trace nor OnDataChanged.
				if (VersionDataCache.CollectionsAreEquivalent(externalIOVersions[index], list)) return;
				// The trace text holds one "{Name: CurrentVersion} " group per non-null entry.
				traceSource.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", list.WhereNotNull().Aggregate("", (c, d) => c + "{" + d.Name + ": " + d.CurrentVersion + "} "));
				externalIOVersions[index] = list;
			}

			// Raised outside the lock, after the slot is updated.
			OnDataChanged();
		}

		private void OnBlacklight1IOVersionsReceived(object sender, VersionListValueEventArgs e)
		{
			if (!(sender is VersionListAssignerControlViewModel)) return;
			// Index 1 maps to slot 0. Regular is not used, because each Blacklight has its own
			// list.
			var index = ((VersionListAssignerControlViewModel)sender).ControlId.Index - 1;
			var list = e.Versions;

			lock (Lock)
			{
				if (VersionDataCache.CollectionsAreEquivalent(blacklight1IOVersions[index], list)) return;
				traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", list.WhereNotNull().Aggregate("", (c, d) => c + "{" + d.Name + ": " + d.CurrentVersion + "} "));
				blacklight1IOVersions[index] = list;
			}

			OnDataChanged();
		}

		private void OnBlacklight2IOVersionsReceived(object sender, VersionListValueEventArgs e)
		{
			if (!(sender is VersionListAssignerControlViewModel)) return;
			var index = ((VersionListAssignerControlViewModel)sender).ControlId.Index - 1;
			var list = e.Versions;

			lock (Lock)
			{
				if (VersionDataCache.CollectionsAreEquivalent(blacklight2IOVersions[index], list)) return;
				traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", list.WhereNotNull().Aggregate("", (c, d) => c + "{" + d.Name + ": " + d.CurrentVersion + "} "));
				blacklight2IOVersions[index] = list;
			}

			OnDataChanged();
		}

		#endregion

		#region Nested fields

		private readonly List<List<VersionData>> externalIOVersions = new List<List<VersionData>>();
		private readonly List<List<VersionData>> blacklight1IOVersions = new List<List<VersionData>>();
		private readonly List<List<VersionData>> blacklight2IOVersions = new List<List<VersionData>>();
		#endregion

		#region Nested methods

		/// <summary>
		/// Fixed components are added as updatable (true), while remote IO rows use
		/// AllowUpdateOfRemoteComponents. Null slots for ports that have not reported are skipped,
		/// and so are null entries inside the lists.
		/// </summary>
		public override void AddToTable(VersionDataTable dataTable)
		{
			lock (Lock)
			{
				foreach (var kvp in UniqueComponentVersions.Where(c => c.Value != null))
				{
					var regularity = kvp.Key;
					foreach (var n in kvp.Value)
						dataTable.AddRow(regularity, n, true);
				}
				// Flattens the three slot lists into one sequence of VersionData, in order:
				// external ports, then Blacklight 1, then Blacklight 2.
				foreach (var n in new[] { externalIOVersions, blacklight1IOVersions, blacklight2IOVersions }.SelectMany(c => c).WhereNotNull().SelectMany(c => c).WhereNotNull())
					dataTable.AddRow(VersionedComponent.RemoteIO, n, AllowUpdateOfRemoteComponents);
			}
		}

		#endregion

		#endregion
	}
}
