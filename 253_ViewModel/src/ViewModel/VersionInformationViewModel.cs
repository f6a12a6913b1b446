/*
 * Collects version lists for local components and remote IO ports and exposes them as a
 * VersionDataTable. The constructor creates a fixed set of component keys and one null slot per
 * MADI and Blacklight port, then subscribes to each source's ReceivedVersions event. The handlers
 * and UpdateComponentVersions store a new list only when it differs from the stored one, and then
 * raise VersionsChanged. syncRoot guards all stored lists, so GetVersionDataTable reads a
 * consistent snapshot while updates arrive. Local components are listed first, followed by remote
 * entries whose Update flag is gated by AllowUpdateOfRemoteComponents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ViewModel.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal sealed class VersionInformationViewModel
    {
        /// <summary>
        /// Keys are fixed by the constructor and later code only replaces values, which is why
        /// SetComponentVersions can check ContainsKey before taking the lock.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;
        /// <summary>
        /// Each list holds one slot per port, in subscription order, and a slot stays null until
        /// that port first reports.
        /// </summary>
        private readonly List<List<VersionData>> madiVersions;
        private readonly List<List<VersionData>> blacklight1Versions;
        private readonly List<List<VersionData>> blacklight2Versions;
        private readonly object syncRoot;

        public VersionInformationViewModel()
        {
            var components = new[]
                           {
                               VersionedComponent.WindowsEmbedded, VersionedComponent.ControlSoftware,
                               VersionedComponent.DspSoftware,     VersionedComponent.DspFirmware,
                               VersionedComponent.InternalA,       VersionedComponent.InternalB,
                               VersionedComponent.BlToMadi1Firmware, VersionedComponent.BlToMadi2Firmware,
                               VersionedComponent.BlToMadi3Firmware, VersionedComponent.BlToMadi4Firmware,
                               VersionedComponent.SyncCardFirmware, VersionedComponent.TileFirmware, VersionedComponent.Internal051Card1, VersionedComponent.Internal051Card2
                           };
            // Each component starts with an empty list, so it contributes no rows until versions
            // arrive.
            this.componentVersions 
                = components.ToDictionary(component => component, component => new List<VersionData>());
            this.madiVersions = new List<List<VersionData>>();
            this.blacklight1Versions = new List<List<VersionData>>();
            this.blacklight2Versions = new List<List<VersionData>>();
            this.syncRoot = new object();

            // On Windows Embedded this fills the WindowsEmbedded entry; elsewhere that entry keeps
            // its empty list.
            this.InitialiseOperatingSystemVersion();
            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += this.OnInternalAVersions;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += this.OnInternalBVersions;

            // The MADI ports of every card share one flat list, and the index computed in
            // OnMadiVersions addresses a slot in it.
            foreach (var port in MadiCardViewModel.All.SelectMany(card => card.BulkIOPorts))
            {
                port.Devices.Firmware.ReceivedVersions += this.OnMadiVersions;
                this.madiVersions.Add(null);
            }

            // Both All[0] and All[1] are read, so at least two Blacklight cards must exist.
            foreach (var port in BlacklightCardViewModel.All[0].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += this.OnBlacklight1Versions;
                this.blacklight1Versions.Add(null);
            }

            foreach (var port in BlacklightCardViewModel.All[1].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += this.OnBlacklight2Versions;
                this.blacklight2Versions.Add(null);
            }
        }

        /// <summary>
        /// Applies only to RemoteIO rows; local component rows are always built with updates
        /// allowed.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents { get; set; } = false;

        private void InitialiseOperatingSystemVersion()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded) {
                var osVersion = ProcessUtil.UncheckRegistry(SeverityTraces.UserActionTrace);
                // The OS version is used as both the current and the required version, with status
                // "Up to date", so the row shows no mismatch.
                var data = new VersionData("Operating System", osVersion, osVersion, "Up to date", false, 0, 0, 0);
                this.componentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { data };
            }
        }

        public VersionDataTable GetVersionDataTable()
        {
            var data = new VersionDataTable();
            lock (this.syncRoot) 
            {
                // Components whose list is null are skipped.
                foreach (var entry in this.componentVersions.Where(pair => pair.Value != null))
                {
                    var component = entry.Key;
                    foreach (var versionData in entry.Value)
                    {
                        data.AddRow(component, versionData, true);
                    }
                }

                // SelectMany flattens the three per-port collections in MADI, Blacklight 1,
                // Blacklight 2 order before they are passed on.
                var remoteVersionLists = ClientAspectToken.AttachFile(new[] 
                    {
                        this.madiVersions, 
                        this.blacklight1Versions, 
                        this.blacklight2Versions
                    }.SelectMany(lists => lists));

                // Every remote entry is recorded under RemoteIO. Its location is carried only by
                // the Connector, DaisyChainIndex and Card values in its data.
                foreach (var versionData in ClientAspectToken.AttachFile(remoteVersionLists.SelectMany(versions => versions)))
                {
                    data.AddRow(VersionedComponent.RemoteIO, versionData, this.AllowUpdateOfRemoteComponents);
                }
            }
            return data;
        }

        public void UpdateComponentVersions(VersionedComponent component, List<VersionData> versions)
        {
            // VersionsChanged is raised only when the stored list actually changed, and only after
            // the lock is released. Repeated identical data therefore fires no event.
            if (this.SetComponentVersions(component, versions)) this.OnVersionsChanged();
        }

        private bool SetComponentVersions(VersionedComponent component, List<VersionData> versions)
        {
            // Unknown components throw ArgumentException instead of adding a key. RemoteIO, for
            // example, is not in the constructor's set.
            if (!this.componentVersions.ContainsKey(component))
                throw new ArgumentException();

            List<VersionData> previousVersions;
            lock (this.syncRoot)
            {
                previousVersions = this.componentVersions[component];

                // Unchanged data returns false without tracing or storing, so repeated identical
                // reports neither log nor notify.
                if (ListsEqual(previousVersions, versions)) 
                    return false;

                // The trace lists every entry as "{Name: CurrentVersion}", for example "{Boot:
                // 1.2} {App: 3.4} ".
                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} Version Data: {1}",
                    component,
                    versions.Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                this.componentVersions[component] = versions;
            }
            return true;
        }

        /// <summary>
        /// Two nulls or the same instance count as equal, and a single null does not. Otherwise the
        /// lists must match element by element in order via IEquatable, so [a, b] against [b, a] is
        /// unequal.
        /// </summary>
        private static bool ListsEqual<T>(ICollection<T> first, ICollection<T> second)
            where T : IEquatable<T>
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null)
                return false;
            if (first.Count != second.Count)
                return false;

            return first.Zip(second, (left, right) => left.Equals(right))
                .All(equal => equal);
        }

        private void OnInternalAVersions(object sender, VersionListValueEventArgs e)
        {
            this.UpdateComponentVersions(VersionedComponent.InternalA, e.Versions);
        }
        private void OnInternalBVersions(object sender, VersionListValueEventArgs e)
        {
            this.UpdateComponentVersions(VersionedComponent.InternalB, e.Versions);
        }
        private void OnMadiVersions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null) return;
            
            // ControlRegular and ControlIndex are both 1-based, and each ControlRegular group
            // spans four slots. For example, ControlRegular 2 with ControlIndex 3 gives (2-1)*4 +
            // (3-1) = 6. An index past the list's end throws from the List indexer.
            var index = (assigner.ControlRegular - 1) * 4 + (assigner.ControlIndex - 1);
            var versionData = e.Versions;
            List<VersionData> previousVersions;

            lock (this.syncRoot)
            {
                // Slots start null, so a port's first non-null report always differs and is
                // stored.
                previousVersions = this.madiVersions[index];

                if (ListsEqual(previousVersions, versionData)) 
                    return;

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "External IO Version Data: {0}",
                    versionData.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                this.madiVersions[index] = versionData;
            }
            // Raised after leaving the lock, as in the other handlers, so subscribers run without
            // holding syncRoot.
            this.OnVersionsChanged();
        }

        private void OnBlacklight1Versions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null) return;
            
            // ControlIndex is 1-based here as well, so 1 maps to slot 0. Blacklight slots are
            // indexed per card, unlike the flat MADI list.
            var index = assigner.ControlIndex - 1;
            var versionData = e.Versions;
            List<VersionData> previousVersions;

            lock (this.syncRoot)
            {
                previousVersions = this.blacklight1Versions[index];

                if (ListsEqual(previousVersions, versionData)) 
                    return;

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 1 IO Version Data: {0}",
                    versionData.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                this.blacklight1Versions[index] = versionData;
            }
            this.OnVersionsChanged();
        }

        private void OnBlacklight2Versions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null) return;
            
            // Uses the same mapping as Blacklight 1, but into the second card's list.
            var index = assigner.ControlIndex - 1;
            var versionData = e.Versions;
            List<VersionData> previousVersions;

            lock (this.syncRoot)
            {
                previousVersions = this.blacklight2Versions[index];

                if (ListsEqual(previousVersions, versionData)) 
                    return;

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 2 IO Version Data: {0}",
                    versionData.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                this.blacklight2Versions[index] = versionData;
            }
            this.OnVersionsChanged();
        }

        /// <summary>
        /// Carries only EventArgs.Empty, so subscribers read the new state through
        /// GetVersionDataTable.
        /// </summary>
        public event EventHandler VersionsChanged;

        private void OnVersionsChanged()
        {
            // The null-conditional call skips raising the event when nobody is subscribed.
            VersionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
