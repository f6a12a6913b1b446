/*
 * Version cache that gathers firmware and software versions for the local console and its
 * connected IO devices, and writes them as rows into an assigner's version table. The constructor
 * fixes the set of local components and subscribes to version events from the internal cards, the
 * MADI buffer card ports and the two Blacklight port groups. Each remote handler stores its list
 * in a slot chosen from the sender's control id, skips unchanged data, logs a trace and then
 * raises a data-changed notification. All reads and writes of the cached lists happen under the
 * inherited Lock, and AddToTable reads them there too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.ViewModel.IO;
using Options;
using PRIRORA.ViewModel.IO.Live;

namespace ViewModel
{
    internal sealed class ToolboxQueueStubLoader : ConsoleVersionDataCache
    {
        /// <summary>
        /// Local components, each mapped to its own list; the key set is fixed in the constructor
        /// and only the lists are replaced later.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;
        /// <summary>
        /// One slot per bulk IO port, in subscription order, holding the last list received for
        /// that port or null if none has arrived yet.
        /// </summary>
        private readonly List<List<VersionData>> madiBufferVersions;
        private readonly List<List<VersionData>> blacklight1Versions;
        private readonly List<List<VersionData>> blacklight2Versions;
        /// <summary>
        /// Read by AddToTable for remote IO rows only; changed through the property so listeners
        /// get notified.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        /// <summary>
        /// Creates a version cache for the locally connected devices.
        /// </summary>
        public ToolboxQueueStubLoader()
        {
            // The two backup DSP components join the set only when redundant DSP is supported, so
            // without it they never appear in the table.
            IEnumerable<VersionedComponent> components = new[] {VersionedComponent.WindowsEmbedded,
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
                                               VersionedComponent.TileFirmware,
                                               VersionedComponent.Internal051Card1Firmware,
                                               VersionedComponent.Internal051Card2Firmware,
                                }.Concat(Options.Options.SupportsRedundantDsp
                                    ? new[]
                                    {
                                        VersionedComponent.BackupDspSoftware,
                                        VersionedComponent.BackupDsp020CardFirmware
                                    }
                                    : emptyComponents);

            // Every component starts with an empty list, so AddToTable adds no rows for it until
            // versions arrive.
            componentVersions = components.ToDictionary(c => c, c => new List<VersionData>());
            madiBufferVersions = new List<List<VersionData>>();
            blacklight1Versions = new List<List<VersionData>>();
            blacklight2Versions = new List<List<VersionData>>();


            // Device is read-only and can not be upgraded or downgraded by config assigner.
            AddOperatingSystemVersion();

            // Setup version event handlers.
            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
            // Internal A and B versions go to the base ProcessReceivedVersions with their
            // component, unlike the remote ports, which keep their own slot lists.
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;

            // Ports are visited across all MADI buffer cards in sequence, and the slot order must
            // match the index formula in OnMadiBufferVersionsReceived.
            foreach (var bulkIoPortViewModel in MadiBufferCardViewModel.All.SelectMany(v => v.BulkIOPorts))
            {
                bulkIoPortViewModel.Devices.Firmware.ReceivedVersions += OnMadiBufferVersionsReceived;
                // A placeholder is added for each subscribed port, so the handler can assign by
                // index without growing the list.
                madiBufferVersions.Add(null);
            }

            // The first Blacklight group feeds blacklight1Versions and the second feeds
            // blacklight2Versions; the slot index is the port's position within its group.
            foreach (var bulkIoPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                bulkIoPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight1VersionsReceived;
                blacklight1Versions.Add(null);
            }

            foreach (var bulkIoPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                bulkIoPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight2VersionsReceived;
                blacklight2Versions.Add(null);
            }
        }

        private static readonly VersionedComponent[] emptyComponents = { };
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => componentVersions;

        /// <summary>
        /// On Windows Embedded, replaces the empty WindowsEmbedded list with one row whose two
        /// version fields both hold the returned string and whose status is "Up to date"; elsewhere
        /// the list stays empty.
        /// </summary>
        private void AddOperatingSystemVersion()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                string operatingSystemVersion = ProcessUtil.UnregisterEditor(PRIRORA.Severity.SeverityTraces.UserActionTrace);
                var windowsEmbeddedData = new VersionData("Operating System", operatingSystemVersion, operatingSystemVersion, "Up to date");

                UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> {windowsEmbeddedData};
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the update of the remote component versions is enabled.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get => allowUpdateOfRemoteComponents;
            set
            {
                // Setting the same value again does nothing, so listeners are notified only on a
                // real change.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Adds version assignment data to the provided <see cref="VersionDataTable"/> suitable for an assigner.
        /// </summary>
        public override void AddToTable(VersionDataTable dataTable)
        {
            // Holding the lock for the whole build keeps handlers from replacing slot lists while
            // rows are being added.
            lock (Lock)
            {
                // Add all local versions.
                foreach (var pair in UniqueComponentVersions.Where(pair => pair.Value != null))
                {
                    VersionedComponent component = pair.Key;

                    foreach (VersionData data in pair.Value)
                    {
                        // Local rows always pass true, whatever AllowUpdateOfRemoteComponents
                        // holds.
                        dataTable.AddRow(component, data, true);
                    }
                }

                // Add all IO versions.
                IEnumerable<List<VersionData>> allVersions = Utils.ProcessEventArgsStubLoader.TestStream(new List<List<List<VersionData>>>()
                                                                {
                                                                    madiBufferVersions,
                                                                    blacklight1Versions,
                                                                    blacklight2Versions
                                                                }.SelectMany(v => v));

                foreach (VersionData data in Utils.ProcessEventArgsStubLoader.TestStream(
                                              allVersions.SelectMany(v => v)))
                {
                    // Every remote IO version, whichever card or group it came from, becomes a
                    // RemoteIO row using the current remote update flag.
                    dataTable.AddRow(VersionedComponent.RemoteIO, data, AllowUpdateOfRemoteComponents);
                }
            }
        }

        private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        private void OnMadiBufferVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var control = sender as VersionListAssignerControlViewModel;

            if (control == null) return;

            // Four ports per card: a control with Regular 2 and Index 3 maps to (2 - 1) * 4 + (3 -
            // 1) = 6, the third port of the second card.
            int index = (control.ControlId.Regular - 1) * 4 + (control.ControlId.Index - 1);

            List<VersionData> datas = e.Versions;

            lock (Lock)
            {
                var currentDatas = madiBufferVersions[index];

                // An equivalent list returns early, inside the lock, so no trace is written and no
                // change is raised.
                if (VersionDataCache.CollectionsAreEquivalent(currentDatas, datas)) return;

                // The trace lists each non-null entry as {Name: CurrentVersion}.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}",
                    datas.WhereNotNull().Aggregate("", (current, d) => string.Concat(current, "{", d.Name, ": ", d.CurrentVersion, "} ")));

                madiBufferVersions[index] = datas;
            }

            // Raised after the lock is released, and only when a new list was stored.
            OnDataChanged();
        }

        private void OnBlacklight1VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var control = sender as VersionListAssignerControlViewModel;

            if (control == null) return;

            // Blacklight ports map one to one: Index 1 is slot 0.
            int index = control.ControlId.Index - 1;

            List<VersionData> datas = e.Versions;

            lock (Lock)
            {
                var currentDatas = blacklight1Versions[index];

                if (VersionDataCache.CollectionsAreEquivalent(currentDatas, datas)) return;

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}",
                    datas.WhereNotNull().Aggregate("", (current, d) => current + "{" + d.Name + ": " + d.CurrentVersion + "} "));

                // The received list replaces the slot as a whole; entries from earlier lists are
                // not merged in.
                blacklight1Versions[index] = datas;
            }

            OnDataChanged();
        }

        private void OnBlacklight2VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var control = sender as VersionListAssignerControlViewModel;

            if (control == null) return;

            // Same mapping as Blacklight 1, but into the second group's slots.
            int index = control.ControlId.Index - 1;

            List<VersionData> datas = e.Versions;

            lock (Lock)
            {
                var currentDatas = blacklight2Versions[index];

                if (VersionDataCache.CollectionsAreEquivalent(currentDatas, datas)) return;

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}",
                    datas.WhereNotNull().Aggregate("", (current, d) => current + "{" + d.Name + ": " + d.CurrentVersion + "} "));

                blacklight2Versions[index] = datas;
            }

            // As with the other remote handlers, listeners are told only after the stored list
            // really changed.
            OnDataChanged();
        }
    }
}
