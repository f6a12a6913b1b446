/*
 * Keeps a live, thread-guarded table of firmware and software versions for the console's own
 * components and for remote IO devices, feeding it to a version table on request. The constructor
 * seeds the operating system entry and subscribes to version events from the two internal IO
 * units, every bulk IO port on the MADI buffer cards, and the ports of the first two Blacklight
 * views. Each event handler stores the received list, under the shared Lock, in a per-port slot
 * chosen from the sender's control id. It logs and raises OnDataChanged only when the list differs
 * from what is stored. AddToTable then copies everything into rows, with remote IO rows marked
 * updatable according to AllowUpdateOfRemoteComponents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal sealed class LiveVersionDataCache : ConsoleVersionDataCache
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveVersionDataCache",
            System.Diagnostics.SourceLevels.Information);
        private static readonly VersionedComponent[] NoComponents = { };

        /// <summary>
        /// Each key starts with an empty list, so lookups by these components never miss; the two
        /// backup DSP components are present only when redundant DSP is supported.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions = new[]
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
            VersionedComponent.MainDspBrooklynSoftware
        }.Concat(Options.Options.SupportsRedundantDsp ? new[]
        {
            VersionedComponent.BackupDspSoftware,
            VersionedComponent.BackupDsp020CardFirmware
        } : NoComponents).ToDictionary(x => x, x => new List<VersionData>());

        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
        {
            get { return componentVersions; }
        }

        /// <summary>
        /// One slot per bulk IO port, in subscription order; a slot stays null until that port
        /// first reports versions.
        /// </summary>
        private readonly List<List<VersionData>> externalIOVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> blacklight1IOVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> blacklight2IOVersions = new List<List<VersionData>>();

        public LiveVersionDataCache()
        {
            // Runs before any event subscription, so the operating system entry is in place before
            // the first received versions can trigger a data change.
            AddOperatingSystemVersion();

            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;

            foreach (var port in MadiBufferCardViewModel.All.SelectMany(card => card.BulkIOPorts))
            {
                port.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
                // Pads the list so the handler can assign by index instead of appending; the slot
                // count equals the port count.
                externalIOVersions.Add(null);
            }
            // Expects at least two Blacklight entries; the first feeds blacklight1IOVersions and
            // the second feeds blacklight2IOVersions.
            foreach (var port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight1IOVersionsReceived;
                blacklight1IOVersions.Add(null);
            }
            foreach (var port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight2IOVersionsReceived;
                blacklight2IOVersions.Add(null);
            }
        }

        private void AddOperatingSystemVersion()
        {
            // Off Windows Embedded, the WindowsEmbedded key keeps its empty list and contributes
            // no rows.
            if (!ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                return;
            }
            var windowsEmbeddedVersion = ProcessUtil.WindowsEmbeddedVersion(Trace);
            var operatingSystemVersionData = new VersionData("Operating System", windowsEmbeddedVersion,
                windowsEmbeddedVersion, "Up to date", false, 0, 0, 0);
            // Replaces the whole list rather than adding to it, so the entry appears exactly once.
            UniqueComponentVersions[VersionedComponent.WindowsEmbedded] =
                new List<VersionData> {operatingSystemVersionData};
        }

        private bool allowUpdateOfRemoteComponents;

        public bool AllowUpdateOfRemoteComponents
        {
            get { return allowUpdateOfRemoteComponents; }
            set
            {
                // Skipping identical values avoids a needless data-changed notification and table
                // rebuild.
                if (value == allowUpdateOfRemoteComponents)
                {
                    return;
                }
                allowUpdateOfRemoteComponents = value;
                OnDataChanged();
            }
        }

        public override void AddToTable(VersionDataTable dataTable)
        {
            lock (Lock)
            {
                // Rows for the console's own components are always passed true for the update
                // flag, unlike remote IO rows below.
                foreach (var dictionaryItem in UniqueComponentVersions.Where(x => x.Value != null))
                {
                    var key = dictionaryItem.Key;
                    foreach (var newItem in dictionaryItem.Value)
                    {
                        dataTable.AddRow(key, newItem, true);
                    }
                }

                // Flattens the three port lists, skipping ports that have not reported yet (null
                // slots) and null entries inside a reported list.
                foreach (var item in new[] {externalIOVersions, blacklight1IOVersions, blacklight2IOVersions}
                    .SelectMany(x => x).WhereNotNull().SelectMany(x => x).WhereNotNull())
                {
                    dataTable.AddRow(VersionedComponent.RemoteIO, item, AllowUpdateOfRemoteComponents);
                }
            }
        }

        /// <summary>
        /// Both internal units go through the base ProcessReceivedVersions under their own
        /// component key rather than a slot list.
        /// </summary>
        private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e) => ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);

        private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e) => ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);

        private void OnExternalIOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            // Events from any other sender type carry no control id to locate a slot, so they are
            // dropped.
            var independentControl = sender as VersionListAssignerControlViewModel;
            if (independentControl == null)
            {
                return;
            }
            // Four ports per card with one-based ids, so Regular 2 and Index 3 give (2-1)*4 +
            // (3-1) = 6, the seventh slot as filled by the constructor.
            var index = (independentControl.ControlId.Regular - 1)*4 + (independentControl.ControlId.Index - 1);
            var updateList = e.Versions;
            lock (Lock)
            {
                // An unchanged list ends the handler here, so it neither logs nor notifies.
                if (VersionDataCache.CollectionsAreEquivalent(externalIOVersions[index], updateList))
                {
                    return;
                }
                // Builds one line of "{Name: CurrentVersion} " pairs, skipping null entries.
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "External IO Version Data: {0}",
                    updateList.WhereNotNull().Aggregate("", (m, n) => m + "{" + n.Name + ": " + n.CurrentVersion + "} "));
                externalIOVersions[index] = updateList;
            }
            // Raised after the lock is released, so listeners that call AddToTable can take Lock
            // again.
            OnDataChanged();
        }

        private void OnBlacklight1IOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var independentControl = sender as VersionListAssignerControlViewModel;
            if (independentControl == null)
            {
                return;
            }
            // Blacklight slots use only the one-based Index, so Index 1 maps to slot 0.
            var index = independentControl.ControlId.Index - 1;
            var updateList = e.Versions;
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(blacklight1IOVersions[index], updateList))
                {
                    return;
                }
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Blacklight 1 IO Version Data: {0}",
                    updateList.WhereNotNull().Aggregate("", (m, n) => m + "{" + n.Name + ": " + n.CurrentVersion + "} "));
                // Stores the received list object itself; a later list for the same port replaces
                // it.
                blacklight1IOVersions[index] = updateList;
            }
            OnDataChanged();
        }

        private void OnBlacklight2IOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var independentControl = sender as VersionListAssignerControlViewModel;
            if (independentControl == null)
            {
                return;
            }
            // Same mapping as the first Blacklight, into the second Blacklight's slot list.
            var index = independentControl.ControlId.Index - 1;
            var updateList = e.Versions;
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(blacklight2IOVersions[index], updateList))
                {
                    return;
                }
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Blacklight 2 IO Version Data: {0}",
                    updateList.WhereNotNull().Aggregate("", (m, n) => m + "{" + n.Name + ": " + n.CurrentVersion + "} "));
                blacklight2IOVersions[index] = updateList;
            }
            OnDataChanged();
        }
    }
}
