/*
 * Gathers version data for the console's software and firmware and writes it into a version table.
 * The constructor records the operating system version and subscribes to version events from the
 * InternalA and InternalB firmware, from every bulk IO port of each MadiBufferCardViewModel, and
 * from the bulk IO ports of the first two Blacklight views. It reserves one empty slot per port.
 * Each handler stores a changed list in its slot under the inherited Lock and then raises
 * OnDataChanged. AddToTable reads every stored list under the same lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal sealed class ConnectionEventArgsBookmarkConverter : ConsoleVersionDataCache
    {
        /// <summary>
        /// Each listed component starts with an empty list, so the dictionary holds a key for every
        /// component even before any data arrives. The two backup DSP keys are added only when
        /// redundant DSP is supported.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> uniqueComponentVersions = new[]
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
            VersionedComponent.External151Card2Firmware,
            VersionedComponent.MainDspBrooklynSoftware,
        }
            .Concat(Options.Options.SupportsRedundantDsp ? new[] { VersionedComponent.BackupDspSoftware, VersionedComponent.BackupDsp020CardFirmware } : new VersionedComponent[0])
            .ToDictionary(x => x, x => new List<VersionData>());

        private bool allowUpdateOfRemoteComponents;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveVersionDataCache", System.Diagnostics.SourceLevels.Information);
        /// <summary>
        /// One entry per MadiBufferCardViewModel bulk IO port, in enumeration order, and null until
        /// that port reports. The two lists below follow the same pattern for each Blacklight view.
        /// </summary>
        private readonly List<List<VersionData>> externalIOVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> blacklight1IOVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> blacklight2IOVersions = new List<List<VersionData>>();

        public ConnectionEventArgsBookmarkConverter()
        {
            AddWindowsEmbeddedVersion();

            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;

            // Adding a null per port sizes the list so that handlers can later assign by index
            // rather than append.
            foreach (DeviceBulkIOPortViewModel port in MadiBufferCardViewModel.All.SelectMany(x => x.BulkIOPorts))
            {
                port.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
                externalIOVersions.Add(null);
            }

            foreach (DeviceBulkIOPortViewModel port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight1VersionsReceived;
                blacklight1IOVersions.Add(null);
            }

            foreach (DeviceBulkIOPortViewModel port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight2VersionsReceived;
                blacklight2IOVersions.Add(null);
            }
        }

        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => uniqueComponentVersions;

        private void AddWindowsEmbeddedVersion()
        {
            // On other platforms the WindowsEmbedded key keeps its empty list, so no operating
            // system row is produced.
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                string windowsVersion = PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(trace).ToString();
                var windowsEmbeddedVersion = new VersionData("Operating System", windowsVersion, windowsVersion, "Up to date", false, "Update", 0, 0, 0);
                UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData>() {windowsEmbeddedVersion};
            }
        }

        public bool AllowUpdateOfRemoteComponents
        {
            get => allowUpdateOfRemoteComponents;
            // OnDataChanged runs only on an actual change, so setting the same value again raises
            // no notification.
            set { if (value != allowUpdateOfRemoteComponents) { allowUpdateOfRemoteComponents = value; OnDataChanged(); } }
        }

        /// <summary>
        /// Unique components are always added as updatable. Remote IO rows take the current
        /// AllowUpdateOfRemoteComponents value. Holding Lock keeps the handlers from replacing a
        /// slot during enumeration.
        /// </summary>
        public override void AddToTable(VersionDataTable dataTable)
        {
            lock (Lock)
            {
                foreach (var componentList in UniqueComponentVersions.Where(pair => pair.Value != null))
                {
                    VersionedComponent component = componentList.Key;

                    foreach (VersionData item in componentList.Value)
                        dataTable.AddRow(component, item, true);
                }

                // Flattens the three slot lists. It skips ports that have not reported (null
                // slots) and null entries inside a reported list.
                foreach (VersionData item in new List<List<VersionData>>[] { externalIOVersions, blacklight1IOVersions, blacklight2IOVersions }.SelectMany(lists => lists).WhereNotNull().SelectMany(list => list).WhereNotNull())
                    dataTable.AddRow(VersionedComponent.RemoteIO, item, AllowUpdateOfRemoteComponents);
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

        /// <summary>
        /// A sender that is not a VersionListAssignerControlViewModel is ignored, because its
        /// ControlId is needed to find the slot.
        /// </summary>
        private void OnExternalIOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // Four slots per Regular value, both values one-based: for example, Regular 2 and
            // Index 3 give (1 * 4) + 2 = 6, and Regular 1 and Index 1 give 0.
            int index = ((assigner.ControlId.Regular - 1) * 4) + (assigner.ControlId.Index - 1);
            List<VersionData> received = e.Versions;

            lock (Lock)
            {
                // An equivalent list returns early, which skips both the trace and the change
                // notification.
                if (CollectionsAreEquivalent(externalIOVersions[index], received))
                {
                    return;
                }

                // Builds a single trace line with one "{Name: CurrentVersion} " group per non-null
                // entry.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "External IO Version Data: {0}", received.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                externalIOVersions[index] = received;
            }

            // Called after the lock is released, so listeners that call AddToTable can take Lock
            // themselves.
            OnDataChanged();
        }

        private void OnBlacklight1VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // Blacklight ports are keyed by the one-based Index alone, so Index 1 maps to slot 0.
            int index = assigner.ControlId.Index - 1;
            List<VersionData> received = e.Versions;

            lock (Lock)
            {
                if (CollectionsAreEquivalent(blacklight1IOVersions[index], received))
                {
                    return;
                }

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", received.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                blacklight1IOVersions[index] = received;
            }

            OnDataChanged();
        }

        private void OnBlacklight2VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // Handles the second Blacklight view the same way as the first, using its own slot
            // list.
            int index = assigner.ControlId.Index - 1;
            List<VersionData> received = e.Versions;

            lock (Lock)
            {
                if (CollectionsAreEquivalent(blacklight2IOVersions[index], received))
                {
                    return;
                }

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", received.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                blacklight2IOVersions[index] = received;
            }

            OnDataChanged();
        }
    }
}
