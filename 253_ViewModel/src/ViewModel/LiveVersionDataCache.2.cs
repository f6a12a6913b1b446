/*
 * Keeps a store of version lists, guarded by Lock, for fixed console components and for each
 * remote IO port, fills it from firmware ReceivedVersions events, and writes it into a
 * VersionDataTable on request. The constructor seeds the operating system entry and subscribes to
 * the internal and port events. It also gives each remote list one null slot per port, so the
 * handlers can write by index. Each port handler works out a slot from the sending control's ids,
 * skips data that has not changed, stores the new list under Lock and then calls OnDataChanged
 * outside the lock. AddToTable writes the fixed components first, then every received remote
 * version as a RemoteIO row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
	/// <summary>
	/// Mutable <see cref="VersionDataCache"/> that pushes live updates to its clients.
	/// </summary>
	internal sealed class LiveVersionDataCache : ConsoleVersionDataCache
	{
		static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

		/// <summary>
		/// Used as the updatable flag for every RemoteIO row written by AddToTable.
		/// </summary>
		bool allowUpdateOfRemoteComponents;

        /// <summary>
        /// Empty fallback for the Concat below when redundant DSP is not supported.
        /// </summary>
        static readonly VersionedComponent[] noComponents = new VersionedComponent[0];

        /// <summary>
        /// Each fixed component starts with an empty list. The backup DSP entries exist only if
        /// Options.Options.SupportsRedundantDsp is true when the instance is built.
        /// </summary>
        readonly Dictionary<VersionedComponent, List<VersionData>> uniqueComponentVersions = new[]
            {
                /* Versioned Control Surface Console Components */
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
                VersionedComponent.External151Card2Firmware,
                VersionedComponent.MainDspBrooklynSoftware
            }
            .Concat(
                /* Possible redundant DSP Components */
                Options.Options.SupportsRedundantDsp ? new[]
                {
                    VersionedComponent.BackupDspSoftware,
                    VersionedComponent.BackupDsp020CardFirmware
                } : noComponents)
            .ToDictionary(c => c, c => new List<VersionData>());

        /// <summary>
        /// One slot per bulk IO port across all MADI buffer cards, in SelectMany order. A slot
        /// stays null until a version list arrives for it.
        /// </summary>
        readonly List<List<VersionData>> externalIOVersions = new List<List<VersionData>>();
        /// <summary>
        /// One slot per bulk IO port of the first MADI-on-Blacklight view model. The slot is the
        /// control's Index minus one.
        /// </summary>
        readonly List<List<VersionData>> blacklight1Versions = new List<List<VersionData>>();
        /// <summary>
        /// One slot per bulk IO port of the second MADI-on-Blacklight view model, using the same
        /// indexing as blacklight1Versions.
        /// </summary>
        readonly List<List<VersionData>> blacklight2Versions = new List<List<VersionData>>();

		/// <summary>
		/// Gives the base class the component dictionary built above.
		/// </summary>
		protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
		{
			get { return uniqueComponentVersions; }
		}

		public LiveVersionDataCache()
		{
			AddOperatingSystemVersion();
			LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersions;
			LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersions;

			// Adds exactly one null slot per port, so list positions line up with the key computed
			// in OnExternalIOVersions.
			foreach (DeviceBulkIOPortViewModel bulkIOPort in MadiBufferCardViewModel.All.SelectMany(card => card.BulkIOPorts))
			{
				bulkIOPort.Devices.Firmware.ReceivedVersions += OnExternalIOVersions;
				externalIOVersions.Add(null);
			}

			// Indexing [0] and [1] requires at least two Blacklight view models to exist.
			foreach (DeviceBulkIOPortViewModel bulkIOPort in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
			{
				bulkIOPort.Devices.Firmware.ReceivedVersions += OnBlacklight1Versions;
				blacklight1Versions.Add(null);
			}

			foreach (DeviceBulkIOPortViewModel bulkIOPort in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
			{
				bulkIOPort.Devices.Firmware.ReceivedVersions += OnBlacklight2Versions;
				blacklight2Versions.Add(null);
			}
		}

		void AddOperatingSystemVersion()
		{
			// On other platforms the WindowsEmbedded entry keeps its empty list and adds no rows.
			if (ProcessUtil.IsRunningOnWindowsEmbedded)
			{
				string version = PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(trace);
				var data = new VersionData("Operating System", version, version, "Up to date");
				UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { data };
			}
		}

		/// <summary>
		/// Gets or sets whether or not remote IO components are allowed to install updates.
		/// </summary>
		public bool AllowUpdateOfRemoteComponents
		{
			get { return allowUpdateOfRemoteComponents; }
			set
			{
				// Only a real change raises OnDataChanged, so setting the same value again causes
				// no refresh.
				if (value != allowUpdateOfRemoteComponents)
				{
					allowUpdateOfRemoteComponents = value;
					OnDataChanged();
				}
			}
		}

		/// <summary>
		/// Adds each associated component version to the backing store.
		/// </summary>
		/// <remarks>
		/// Each component version may be added as an individual row.
		/// In such cases, grouping additional components as well as
		/// further customization of the group headers and widget visibility
		/// must be separately handled by external logic.
		/// </remarks>
		/// <param name="dataTable">Backing table to receive data.</param>
		public override void AddToTable(VersionDataTable dataTable)
		{
			lock (Lock)
			{
				// Null lists are skipped, and empty lists add no rows. Rows for fixed components
				// are always marked updatable.
				foreach (var component in UniqueComponentVersions.Where(kvl => kvl.Value != null))
				{
					VersionedComponent key = component.Key;
					foreach (VersionData versionData in component.Value)
					{
						dataTable.AddRow(key, versionData, true);
					}
				}

				// Flattens the three port lists and drops slots not yet filled as well as null
				// entries inside received lists. It then writes one RemoteIO row per remaining
				// version.
				foreach (VersionData versionData in
					new[] { externalIOVersions, blacklight1Versions, blacklight2Versions }
						.SelectMany(c => c)
						.WhereNotNull()
						.SelectMany(c => c)
						.WhereNotNull())
				{
					dataTable.AddRow(VersionedComponent.RemoteIO, versionData, AllowUpdateOfRemoteComponents);
				}
			}
		}

		void OnInternalAVersions(object sender, VersionListValueEventArgs e)
		{
			// InternalA and InternalB go through ProcessReceivedVersions, keyed by component,
			// rather than through the index-based port lists.
			ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
		}

		void OnInternalBVersions(object sender, VersionListValueEventArgs e)
		{
			ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
		}

		void OnExternalIOVersions(object sender, VersionListValueEventArgs e)
		{
			// Events from senders of any other type are ignored.
			var control = sender as VersionListAssignerControlViewModel;
			if (null == control) { return; }

			// Maps the 1-based Regular and Index to a slot, with four slots per Regular. For
			// example, Regular 2 and Index 3 give (2-1)*4 + (3-1) = 6.
			int key = (control.ControlId.Regular - 1) * 4 + (control.ControlId.Index - 1);
			var val = e.Versions;
			lock (Lock)
			{
				// Avoid heavy data handling when there is actually no change.
				if (
					VersionDataCache.CollectionsAreEquivalent(externalIOVersions[key], val)
				)
				{ return; }

				// Logs each non-null entry as {Name: CurrentVersion}.
				trace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", val.WhereNotNull().Aggregate("", (collection, current) => collection + "{" + current.Name + ": " + current.CurrentVersion + "} "));
				externalIOVersions[key] = val;
			}

			// Raised after the lock is released, and only when the slot's content changed.
			OnDataChanged();
		}

		void OnBlacklight1Versions(object sender, VersionListValueEventArgs e)
		{
			var control = sender as VersionListAssignerControlViewModel;
			if (null == control) { return; }

			// Index 1 maps to slot 0 of this Blacklight's list.
			int key = control.ControlId.Index - 1;
			var val = e.Versions;
			lock (Lock)
			{
				// Avoid heavy data handling when there is actually no change.
				if (VersionDataCache.CollectionsAreEquivalent(blacklight1Versions[key], val))
				{ return; }

				trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", val.WhereNotNull().Aggregate("", (collection, current) => collection + "{" + current.Name + ": " + current.CurrentVersion + "} "));

				blacklight1Versions[key] = val;
			}

			// Called outside the lock, and skipped by the early return when nothing changed.
			OnDataChanged();
		}

		void OnBlacklight2Versions(object sender, VersionListValueEventArgs e)
		{
			var control = sender as VersionListAssignerControlViewModel;
			if (null == control) { return; }

			// Same slot mapping as the first Blacklight, but into blacklight2Versions.
			int key = control.ControlId.Index - 1;
			var val = e.Versions;
			lock (Lock)
			{
				// Avoid heavy data handling when there is actually no change.
				if (VersionDataCache.CollectionsAreEquivalent(blacklight2Versions[key], val))
				{ return; }

				trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", val.WhereNotNull().Aggregate("", (collection, current) => collection + "{" + current.Name + ": " + current.CurrentVersion + "} "));

				blacklight2Versions[key] = val;
			}

			OnDataChanged();
		}
	}
}
