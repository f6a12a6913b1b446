/*
 * Gathers software and firmware version lists for console components and remote IO ports, and
 * builds a version table from them. Local components sit in a dictionary keyed by component and
 * are fed through ProcessReceivedVersions. Remote IO versions sit in three per-port slot lists,
 * fed by the ReceivedVersions events that the constructor subscribes to. Every writer and
 * BuildUpdateDataTable take syncRoot. A writer raises OnDataChanged, after releasing the lock,
 * only when the new list differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.ViewModel.Versioning
{
	public sealed class LiveVersionDataCache : VersionDataCache
	{
		/// <summary>
		/// Holds one entry per component listed in the constructor, and only these keys are
		/// accepted by UpdateComponentVersions.
		/// </summary>
		private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;
		/// <summary>
		/// Holds one slot per MADI bulk IO port, in the order the ports were enumerated; a slot
		/// stays null until that port reports versions.
		/// </summary>
		private readonly List<List<VersionData>> externalIOVersions;
		/// <summary>
		/// Uses the same per-port slot scheme for the bulk IO ports of the first and second
		/// Blacklight cards.
		/// </summary>
		private readonly List<List<VersionData>> blacklight1Versions;
		private readonly List<List<VersionData>> blacklight2Versions;
		/// <summary>
		/// Guards all four collections between the event handlers and BuildUpdateDataTable.
		/// </summary>
		private readonly object syncRoot;
		private bool allowUpdateOfRemoteComponents;

		public LiveVersionDataCache()
		{
			VersionedComponent[] enums = new VersionedComponent[]{
				VersionedComponent.WindowsEmbedded,
				VersionedComponent.ControlSoftware,
				VersionedComponent.DspSoftware,
				VersionedComponent.Dsp020CardFirmware,
				VersionedComponent.InternalA,
				VersionedComponent.InternalB,
				VersionedComponent.External051Card1Firmware,
				VersionedComponent.External051Card2Firmware,
				VersionedComponent.External051Card3Firmware,
				VersionedComponent.External051Card4Firmware,
				VersionedComponent.SyncCardFirmware,
				VersionedComponent.TileFirmware,
				VersionedComponent.Internal051Card1Firmware,
				VersionedComponent.Internal051Card2Firmware
			};

			// Every listed component starts with an empty list, so it adds no rows to the table
			// until versions arrive.
			this.componentVersions = enums.ToDictionary(x => x, x => new List<VersionData>());
			this.externalIOVersions = new List<List<VersionData>>();
			this.blacklight1Versions = new List<List<VersionData>>();
			this.blacklight2Versions = new List<List<VersionData>>();

			this.syncRoot = new object();

			this.AddOperatingSystemVersion();

			LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += this.OnInternalAReceivedVersions;
			LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += this.OnInternalBReceivedVersions;

			// Adds one null slot per port, because the handlers later assign by index into these
			// lists.
			foreach (var bulkIo in MadiCardViewModel.All.SelectMany(x => x.BulkIOPorts))
			{
				bulkIo.Devices.Firmware.ReceivedVersions += this.OnExternalIOReceivedVersions;
				this.externalIOVersions.Add(null);
			}

			// Needs at least two Blacklight cards, since All[0] and All[1] are read directly.
			foreach (var bulkIo in BlacklightCardViewModel.All[0].BulkIOPorts)
			{
				bulkIo.Devices.Firmware.ReceivedVersions += this.OnBlacklight1ReceivedVersions;
				this.blacklight1Versions.Add(null);
			}

			foreach (var bulkIo in BlacklightCardViewModel.All[1].BulkIOPorts)
			{
				bulkIo.Devices.Firmware.ReceivedVersions += this.OnBlacklight2ReceivedVersions;
				this.blacklight2Versions.Add(null);
			}
		}

		/// <summary>
		/// On Windows Embedded, replaces the empty WindowsEmbedded list with a single row built
		/// from the string CloseConfig returns; elsewhere that component keeps no rows.
		/// </summary>
		private void AddOperatingSystemVersion()
		{
			if (PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
			{
                string osVersion = PRIRORA.UtilsLib.ProcessUtil.CloseConfig(global::PRIRORA.Severity.SeverityTraces.UserActionTrace);
                VersionData vd = new VersionData("Operating System", osVersion, osVersion, "Up to date", false, 0, 0, 0);
				this.componentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData>(){ vd };
			}
		}

		/// <summary>
		/// Raises OnDataChanged only when the value actually changes, because this value is written
		/// into every remote IO row of the table.
		/// </summary>
		public bool AllowUpdateOfRemoteComponents		
		{
			get{ return this.allowUpdateOfRemoteComponents; }
			set
			{
				if (value != this.allowUpdateOfRemoteComponents)
				{
					this.allowUpdateOfRemoteComponents = value;
					this.OnDataChanged();
				}
			}
		}

		/// <summary>
		/// Builds the rows under the lock. Each local component's versions come first, in
		/// dictionary order, with true as the last argument. Every remote IO version follows, from
		/// the external, Blacklight 1 and Blacklight 2 slots in that order, passed
		/// AllowUpdateOfRemoteComponents instead.
		/// </summary>
		public override VersionDataTable BuildUpdateDataTable()
		{
			var data = new VersionDataTable<VersionedComponent>();
			lock(this.syncRoot)
			{
				foreach (var kvp in this.componentVersions.Where(kvp => kvp.Value != null))
				{
					var component = kvp.Key;
					foreach (var version in kvp.Value)
					{
						data.AddRow(component, version, true);
					}
				}
				var holder = new[] { this.externalIOVersions, this.blacklight1Versions, this.blacklight2Versions };
				var list = holder.SelectMany(x => x).RebuildNode();
				foreach (var version in list.SelectMany(x => x).RebuildNode())
				{
					data.AddRow(VersionedComponent.RemoteIO, version, this.AllowUpdateOfRemoteComponents);
				}
			}
			return data;
		}

		/// <summary>
		/// Serves as the entry point for local components, so the component must be one of the keys
		/// set up in the constructor.
		/// </summary>
		public void ProcessReceivedVersions(VersionedComponent component, List<VersionData> versions)
		{
			if(this.UpdateComponentVersions(component, versions))
				this.OnDataChanged();
		}

		/// <summary>
		/// Returns false and leaves state unchanged when CollectionsAreEquivalent finds the stored
		/// and new lists match; otherwise it logs, stores the new list and returns true. Throws
		/// ArgumentException for a component outside the dictionary, such as RemoteIO.
		/// </summary>
		private bool UpdateComponentVersions(VersionedComponent component, List<VersionData> versions)
		{
			if (!this.componentVersions.ContainsKey(component))
				throw new System.ArgumentException();
			lock(this.syncRoot)
			{
				var currentConfiguration = this.componentVersions[component];
				if (CollectionsAreEquivalent(currentConfiguration, versions))
					return false;

                // Each entry is logged as "{Name: CurrentVersion} ", so entries A 1.0 and B 2.0
                // appear as "{A: 1.0} {B: 2.0} ".
                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Information, 0,    
					"{0} Version Data: {1}",
					component,
					versions.Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

				this.componentVersions[component] = versions;
			}
			return true;
		}

		void OnInternalAReceivedVersions(object sender, VersionListValueEventArgs e)
		{
            this.ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
		}

		void OnInternalBReceivedVersions(object sender, VersionListValueEventArgs e)
		{
            this.ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
		}

		void OnExternalIOReceivedVersions(object sender, VersionListValueEventArgs e)
		{
			// Only VersionListAssignerControlViewModel senders carry the control numbers needed to
			// find the slot, so any other sender is ignored.
			var avrc = sender as VersionListAssignerControlViewModel;
			if (avrc == null)
				return;

			// Takes four ports per ControlRegular, both numbers 1-based: ControlRegular 2 with
			// ControlIndex 3 gives 1*4+2 = slot 6, which must lie within the slots added in the
			// constructor.
			int index = (avrc.ControlRegular - 1) * 4 + (avrc.ControlIndex - 1);
			var newVersions = e.Versions;
			lock(this.syncRoot)
			{
				var oldVersions = this.externalIOVersions[index];

				// Returning inside the lock skips both the log entry and OnDataChanged.
				if (CollectionsAreEquivalent(oldVersions, newVersions))
					return;

                // Null entries in the new list are left out of the log text.
                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
					"External IO Version Data: {0}",
					newVersions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

				this.externalIOVersions[index] = newVersions;
			}

			// Raised after the lock is released, so listeners run without syncRoot held.
			this.OnDataChanged();
		}

		void OnBlacklight1ReceivedVersions(object sender, VersionListValueEventArgs e)
		{
			var avrc = sender as VersionListAssignerControlViewModel;
			if (avrc == null)
				return;

			// Blacklight slots use only the 1-based ControlIndex, so ControlIndex 1 maps to slot
			// 0.
			int index = avrc.ControlIndex - 1;
			var newVersions = e.Versions;
			lock (this.syncRoot)
			{
				var oldVersions = this.blacklight1Versions[index];

				if (CollectionsAreEquivalent(oldVersions, newVersions))
					return;

                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
					"Blacklight 1 IO Version Data: {0}",
					newVersions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

				this.blacklight1Versions[index] = newVersions;
			}
			this.OnDataChanged();
		}

		/// <summary>
		/// Mirrors the Blacklight 1 handler, but against the second card's slots.
		/// </summary>
		void OnBlacklight2ReceivedVersions(object sender, VersionListValueEventArgs e)
		{
			var avrc = sender as VersionListAssignerControlViewModel;
			if (avrc == null)
				return;

			int index = avrc.ControlIndex - 1;
			var newVersions = e.Versions;
			lock (this.syncRoot)
			{
				var oldVersions = this.blacklight2Versions[index];

				if (CollectionsAreEquivalent(oldVersions, newVersions))
					return;

                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                     System.Diagnostics.TraceEventType.Information,
                     0,

					"Blacklight 2 IO Version Data: {0}",
					newVersions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));
				this.blacklight2Versions[index] = newVersions;
			}
			this.OnDataChanged();
		}
	}
}
