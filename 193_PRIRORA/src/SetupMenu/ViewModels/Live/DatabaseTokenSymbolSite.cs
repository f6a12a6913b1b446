/*
 * Collects version information for the console's own components and its external IO devices, and
 * writes it into a VersionDataTable. Per-component lists live in a dictionary. IO device lists are
 * kept in three slot-indexed lists, which change handlers fill from VersionListValueEventArgs sent
 * by VersionListAssignerControlViewModel senders. The three IO handlers update their slots under
 * the inherited Lock, which AddToTable also takes while reading. They raise OnDataChanged only
 * after a real change, and outside the lock.
 */
namespace SetupMenu.ViewModels.Live 
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.ViewModel.IO;
    using PRIRORA.ViewModel.Versioning;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    internal sealed class DatabaseTokenSymbolSite : ConsoleVersionDataCache
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);
        private static readonly VersionedComponent[] DefaultComponents = new VersionedComponent[0];
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;
        /// <summary>
        /// One entry per IO device slot. Handlers overwrite by computed index through the List
        /// indexer, so the list must already hold at least that many entries, which may be null.
        /// </summary>
        private readonly List<List<VersionData>> externalIoVersions;
        private readonly List<List<VersionData>> blacklight1IoVersions;
        private readonly List<List<VersionData>> blacklight2IoVersions;
        private bool allowUpdateOfRemoteComponents;
        /// <summary>
        /// Gets a mapping of components to versions on those components
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => this.componentVersions;

        /// <summary>
        /// Runs only on Windows Embedded; otherwise nothing is added. It replaces any earlier
        /// WindowsEmbedded list with a single row.
        /// </summary>
        private void AddWindowsEmbeddedVersion()
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var version = PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(
    Trace).ToString();
                // The same version string fills both version arguments, together with the fixed
                // status "Up to date" and false.
                var windowsVersion = new VersionData(
                    "Operating System",
                    version,
                    version,
                    "Up to date",
                    false,
                    "Update");
                this.UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { windowsVersion };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the remote components may be updated.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return this.allowUpdateOfRemoteComponents;
            }

            set
            {
                // Assigning the current value does nothing, which avoids spurious change
                // notifications. The flag matters because AddToTable passes it for every external
                // IO row.
                if (value != this.allowUpdateOfRemoteComponents)
                {
                    this.allowUpdateOfRemoteComponents = value;
                    this.OnDataChanged();
                }
            }
        }

        public override void AddToTable(VersionDataTable dataTable)
        {
            lock (this.Lock)
            {
                // Components whose list is null are skipped entirely.
                foreach (
                    var keyValue in
                    this.UniqueComponentVersions
                        .Where(pair => pair.Value != null))
                {
                    var component = keyValue.Key;
                    var verData = keyValue.Value;
foreach (var versionData in verData)
                    {
                        // Rows for the console's own components always get true here, unlike the
                        // external IO rows below.
                        dataTable.AddRow(component, versionData, true);
                    }
                }

                // Flattens the three slot lists into one sequence. Empty slots and null entries
                // inside a slot are both dropped by the two WhereNotNull calls.
                var externalIoVersionData = new[] { this.externalIoVersions, this.blacklight1IoVersions, this.blacklight2IoVersions }
                    .SelectMany(versionLists => versionLists)
                    .WhereNotNull().SelectMany(versions => versions)
                    .WhereNotNull();
                foreach (var verData in externalIoVersionData)
                {
                    dataTable.AddRow(
                        VersionedComponent.ExternalIODevice,
                        verData,
                    this.AllowUpdateOfRemoteComponents);
                }
            }
        }

        private void OnMasterCpuVersionsChanged(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.MasterCpu, e.Versions);
        }

        private void OnRedundantCpuVersionsChanged(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.RedundantCpu, e.Versions);
        }

        private void OnExternalIoVersionsChanged(object sender, VersionListValueEventArgs e)
        {
            // Senders of any other type are ignored, because the slot index comes from the
            // sender's ControlId.
            var listener = sender as VersionListAssignerControlViewModel;

            if (listener == null)
            {
                return;
            }

// Maps 1-based Regular and Index values onto slots in groups of four. For example, Regular 2 and
// Index 3 give (1 * 4) + 2 = 6.
var index = ((listener.ControlId.Regular - 1) * 4) + (listener.ControlId.Index - 1);

            var versions = e.Versions;

            lock (this.Lock)
            {
                // An equivalent list causes an early return, so no trace entry is written and no
                // change is raised.
                if (VersionDataCache.CollectionsAreEquivalent(this.externalIoVersions[index], versions))
                {
                    return;
                }

                // Logs each non-null entry as "{Name: CurrentVersion} " appended in order.
                Trace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", versions.WhereNotNull().Aggregate(string.Empty, (text, data) => text + "{" + data.Name + ": " + data.CurrentVersion + "} "));

                this.externalIoVersions[index] = versions;
            }

            // Raised after the lock is released, so change handling runs without it held.
            this.OnDataChanged();
        }

        private void OnBlacklight1IoVersionsChanged(object sender, VersionListValueEventArgs e)
        {
            var listener = sender as VersionListAssignerControlViewModel;

            if (listener == null)
            {
                return;
            }

            // The 1-based Index maps directly to a slot, so Index 1 becomes slot 0.
            var index = listener.ControlId.Index - 1;
            var versions = e.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.blacklight1IoVersions[index], versions))
                {
                    return;
                }

                Trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", versions.WhereNotNull().Aggregate(string.Empty, (text, data) => text + "{" + data.Name + ": " + data.CurrentVersion + "} "));

                this.blacklight1IoVersions[index] = versions;
            }

            this.OnDataChanged();
        }

        private void OnBlacklight2IoVersionsChanged(object sender, VersionListValueEventArgs e)
        {
            var listener = sender as VersionListAssignerControlViewModel;

            if (listener == null)
            {
                return;
            }

// Uses the same slot mapping as the first Blacklight set, but indexes the second set's list.
var index = listener.ControlId.Index - 1;
            var versions = e.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.blacklight2IoVersions[index], versions))
                {
                    return;
                }

                Trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", versions.WhereNotNull().Aggregate(string.Empty, (text, data) => text + "{" + data.Name + ": " + data.CurrentVersion + "} "));

                this.blacklight2IoVersions[index] = versions;
            }

            this.OnDataChanged();
        }
    }
}
