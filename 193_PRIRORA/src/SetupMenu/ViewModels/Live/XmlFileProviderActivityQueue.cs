/*
 * Keeps a version cache that feeds rows into a VersionDataTable. Per-component version lists live
 * in a dictionary, and IO version lists live in three fixed-size slot lists. Change handlers
 * replace one slot while holding the base Lock, skip updates whose contents are unchanged, and
 * raise OnDataChanged once Lock is released. AddToTable reads both stores under the same Lock and
 * flattens them into rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.TempestUtils;


namespace SetupMenu.ViewModels.Live
{
	internal sealed class XmlFileProviderActivityQueue : ConsoleVersionDataCache
	{
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);
		private static readonly VersionedComponent[] NoComponents = new VersionedComponent[0];
		/// <summary>
		/// Backing store for UniqueComponentVersions, so the base class and this class share the
		/// same instance.
		/// </summary>
		private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions = new Dictionary<VersionedComponent, List<VersionData>>();
		/// <summary>
		/// One slot per list position; a handler replaces a slot's list outright and never edits it
		/// in place.
		/// </summary>
		private readonly List<List<VersionData>> externalIoVersions = new List<List<VersionData>>
		{
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>()
		};
		private readonly List<List<VersionData>> blacklight1IoVersions = new List<List<VersionData>>
		{
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>()
		};
		private readonly List<List<VersionData>> blacklight2IoVersions = new List<List<VersionData>>
		{
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>(),
			new List<VersionData>()
		};
		/// <summary>
		/// Decides whether IO rows are added to the table as updatable.
		/// </summary>
		private bool allowUpdateOfRemoteComponents;

		protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
		{
			get
			{
				return componentVersions;
			}
		}

		/// <summary>
		/// Runs only on Windows Embedded and replaces any existing OperatingSystem entry with a
		/// single row. The same version string is passed for both version fields.
		/// </summary>
		private void AddOperatingSystemVersion()
		{
			if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
			{
				string text = PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(Trace).ToString();
				VersionData versionData = new VersionData("Operating System", text, text, "Up to date", false, "Update", 0, 0, 0, null);
				UniqueComponentVersions[VersionedComponent.OperatingSystem] = new List<VersionData> { versionData };
			}
		}

		public bool AllowUpdateOfRemoteComponents
		{
			get
			{
				return allowUpdateOfRemoteComponents;
			}
			set
			{
				// Listeners are notified only on a real change, so setting the same value twice
				// raises OnDataChanged once.
				if (value != allowUpdateOfRemoteComponents)
				{
					allowUpdateOfRemoteComponents = value;
					OnDataChanged();
				}
			}
		}

		/// <summary>
		/// Holds Lock for the whole read, so a handler cannot swap a slot partway through building
		/// the table.
		/// </summary>
		public override void AddToTable(VersionDataTable dataTable)
		{
			lock (Lock)
			{
				// A component whose list is null adds no rows, while its non-null entries are all
				// passed as updatable.
				foreach (KeyValuePair<VersionedComponent, List<VersionData>> keyValuePair in 
						 UniqueComponentVersions.Where(pair => pair.Value != null))
				{
					VersionedComponent key = keyValuePair.Key;
					foreach (VersionData versionData in keyValuePair.Value)
						dataTable.AddRow(key, versionData, true);
				}
				// The three slot lists are flattened into one sequence, skipping null slots and
				// null entries. Every IO row is filed under Marcus and uses the current
				// AllowUpdateOfRemoteComponents value.
				foreach (VersionData versionData in new[] { externalIoVersions, blacklight1IoVersions, blacklight2IoVersions }.SelectMany(lists => lists).WhereNotNull().SelectMany(list => list).WhereNotNull())
					dataTable.AddRow(VersionedComponent.Marcus, versionData, AllowUpdateOfRemoteComponents);
			}
		}

		/// <summary>
		/// Forwards the received list to the base ProcessReceivedVersions under the Uart component.
		/// </summary>
		private void OnUartVersionsChanged(object sender, VersionListValueEventArgs e)
		{
			ProcessReceivedVersions(VersionedComponent.Uart, e.Versions);
		}

		private void OnDaglVersionsChanged(object sender, VersionListValueEventArgs e)
		{
			ProcessReceivedVersions(VersionedComponent.DAgl, e.Versions);
		}

		/// <summary>
		/// A sender that is not a VersionListAssignerControlViewModel is ignored, because its
		/// ControlId is needed to pick the slot.
		/// </summary>
		private void OnExternalIoVersionsChanged(object sender, VersionListValueEventArgs e)
		{
			VersionListAssignerControlViewModel listControl = sender as VersionListAssignerControlViewModel;
			if (listControl == null)
				return;
			// Both ids are one-based and each Regular value spans four slots. For example, Regular
			// 1, Index 2 gives slot 1, and Regular 2, Index 1 gives slot 4.
			int index = (listControl.ControlId.Regular - 1) * 4 + (listControl.ControlId.Index - 1);
			List<VersionData> versions = e.Versions;
			lock (Lock)
			{
				// An equivalent list returns early, so no trace is written and no change
				// notification is raised.
				if (VersionDataCache.CollectionsAreEquivalent(externalIoVersions[index], versions))
					return;
				Trace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", new object[]
				{
					versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
				});
				externalIoVersions[index] = versions;
			}
			// Raised after Lock is released, so listeners run without holding it.
			OnDataChanged();
		}

		private void OnBlacklight1IoVersionsChanged(object sender, VersionListValueEventArgs e)
		{
			VersionListAssignerControlViewModel listControl = sender as VersionListAssignerControlViewModel;
			if (listControl == null)
				return;
			// Only Index selects the slot here, so Index 1 maps to slot 0 of the four.
			int index = listControl.ControlId.Index - 1;
			List<VersionData> versions = e.Versions;
			lock (Lock)
			{
				if (VersionDataCache.CollectionsAreEquivalent(blacklight1IoVersions[index], versions))
					return;
				Trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", new object[]
				{
					versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
				});
				blacklight1IoVersions[index] = versions;
			}
			OnDataChanged();
		}

		/// <summary>
		/// Same flow as the Blacklight 1 handler, but it uses the ten-slot list.
		/// </summary>
		private void OnBlacklight2IoVersionsChanged(object sender, VersionListValueEventArgs e)
		{
			VersionListAssignerControlViewModel listControl = sender as VersionListAssignerControlViewModel;
			if (listControl == null)
				return;
			int index = listControl.ControlId.Index - 1;
			List<VersionData> versions = e.Versions;
			lock (Lock)
			{
				if (VersionDataCache.CollectionsAreEquivalent(blacklight2IoVersions[index], versions))
					return;
				Trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", new object[]
				{
					versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
				});
				blacklight2IoVersions[index] = versions;
			}
			OnDataChanged();
		}
	}
}
