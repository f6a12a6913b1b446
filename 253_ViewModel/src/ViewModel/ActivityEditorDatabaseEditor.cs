/*
 * Caches version data for the console's fixed components and its remote IO ports, and writes it
 * into a version table on request. The constructor stores the operating system version, then
 * subscribes to ReceivedVersions on the two internal cards, on each bulk IO port of every MADI
 * buffer card, and on the ports of the first two Blacklight view models. Each port subscription
 * also adds one null slot to a matching list. Port handlers work out a slot index from the
 * sender's control id and replace that slot under Lock only when the contents differ, then trace
 * it and raise OnDataChanged. AddToTable reads the dictionary and all three slot lists under the
 * same Lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

using VersionData = PRIRORA.NetworkTypes.VersionData;

namespace ViewModel
{

    internal sealed class ActivityEditorDatabaseEditor : ConsoleVersionDataCache
    {
        /// <summary>
        /// Backing field for AllowUpdateOfRemoteComponents; its value is passed as the last AddRow
        /// argument for every remote IO row.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        /// <summary>
        /// One empty list per fixed component. The keys are fixed here and only the values are
        /// replaced later. The two backup DSP keys are present only if
        /// Options.Options.SupportsRedundantDsp is true when the instance is created.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> uniqueComponentVersions
            = new[]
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
                }
                .Concat(Options.Options.SupportsRedundantDsp
                    ? new[]
                    {
                        VersionedComponent.BackupDspSoftware,
                        VersionedComponent.BackupDsp020CardFirmware
                    }
                    : noComponents)
                .ToDictionary(
                    versionedComponent => versionedComponent,
                    versionedComponent => new List<VersionData>());

        /// <summary>
        /// One slot per bulk IO port over all MADI buffer cards, in enumeration order; null means
        /// no versions received yet. The handler's index (Regular - 1) * 4 + (Index - 1) relies on
        /// this order with four ports per card.
        /// </summary>
        private readonly List<List<VersionData>> externalIOVersions = new List<List<VersionData>>();
        /// <summary>
        /// One slot per port of the first Blacklight view model, indexed by Index - 1.
        /// </summary>
        private readonly List<List<VersionData>> blacklight1IOVersions = new List<List<VersionData>>();
        /// <summary>
        /// One slot per port of the second Blacklight view model, indexed by Index - 1.
        /// </summary>
        private readonly List<List<VersionData>> blacklight2IOVersions = new List<List<VersionData>>();

        public ActivityEditorDatabaseEditor()
        {
            // Replaces the WindowsEmbedded list only when running on Windows Embedded; otherwise
            // the empty list from the initializer remains.
            StoreWindowsEmbeddedVersion();

            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;

            // Each port adds exactly one null slot, so the slot count equals the port count before
            // any event can index into it.
            foreach (var device in MadiBufferCardViewModel.All.SelectMany(
                c => c.BulkIOPorts))
            {
                device.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
                externalIOVersions.Add(default(List<VersionData>));
            }

            // Requires GetAllMadiOnBlacklightViewModels to return at least two entries; entries 0
            // and 1 feed the two Blacklight lists.
            foreach (var device in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                device.Devices.Firmware.ReceivedVersions += OnBlacklight1VersionsReceived;
                blacklight1IOVersions.Add(default(List<VersionData>));
            }
            foreach (var device in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                device.Devices.Firmware.ReceivedVersions += OnBlacklight2VersionsReceived;
                blacklight2IOVersions.Add(default(List<VersionData>));
            }
        }

        /// <summary>
        /// Static, so every instance traces to the same "LiveVersionDataCache" source at
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveVersionDataCache",
            SourceLevels.Information);

        /// <summary>
        /// Empty array passed to Concat when redundant DSP is not supported, so the backup DSP keys
        /// are left out.
        /// </summary>
        private static readonly VersionedComponent[] noComponents = new VersionedComponent[0];

        /// <summary>
        /// Hands the base class the instance dictionary built above.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
        {
            get { return uniqueComponentVersions; }
        }

        private void StoreWindowsEmbeddedVersion()
        {
            // Retrieve the Windows Embedded version for this device and store it.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                string windowsEmbeddedVersion =
                    ProcessUtil.WindowsEmbeddedVersion(traceSource);

                // The same version string is passed for both version arguments, with the status
                // text "Up to date".
                VersionData dataObject = new VersionData("Operating System", windowsEmbeddedVersion,
                    windowsEmbeddedVersion,
                    "Up to date", false, 0, 0, 0);

                // Assigns a new one-item list rather than adding to the existing empty list.
                UniqueComponentVersions[VersionedComponent.WindowsEmbedded] =
                    new List<VersionData>
                    {
                        dataObject
                    };

            }
        }

        /// <summary>
        /// Indicates whether the status of the remote IO components is checked when they are added to a version table.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get { return allowUpdateOfRemoteComponents; }
            set
            {
                // Only a real change raises OnDataChanged; setting the current value again
                // notifies nobody.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        public override void AddToTable(VersionDataTable dataTable)
        {

            // Same Lock as the port handlers, so the table never sees a slot half-replaced.
            lock (Lock)
            {
                // Skips components whose list is null; every fixed-component row is added with
                // true as the third argument.
                foreach (var versionedComponentVersionsPair
                    in UniqueComponentVersions.Where(kvp => kvp.Value != null))
                {
                    VersionedComponent component = versionedComponentVersionsPair.Key;
                    foreach (var versionData in versionedComponentVersionsPair.Value)
                        dataTable.AddRow(component, versionData, true);
                }

                // Flattens the three slot lists, drops null slots for ports that have not
                // reported, then drops null entries inside each received list.
                IEnumerable<VersionData> allRemoteComponents = new[]
                    {
                        externalIOVersions,
                        blacklight1IOVersions,
                        blacklight2IOVersions
                    }
                    .SelectMany(_ => _)
                    .WhereNotNull()
                    .SelectMany(_ => _)
                    .WhereNotNull();

                foreach (VersionData versionData in allRemoteComponents)
                    dataTable.AddRow(VersionedComponent.RemoteIO, versionData,
                        AllowUpdateOfRemoteComponents);
            }
        }

        private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            // InternalA and InternalB go through the base class ProcessReceivedVersions rather
            // than a slot list.
            ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        private void OnExternalIOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            // Events from any other sender type are ignored.
            VersionListAssignerControlViewModel control = sender as VersionListAssignerControlViewModel;
            if (control == null)
                return;

            // Example: Regular 2 and Index 3 give (2 - 1) * 4 + (3 - 1) = 6, the seventh slot. An
            // id outside the list makes the indexer throw ArgumentOutOfRangeException.
            int flatIndex = (control.ControlId.Regular - 1) * 4 + (control.ControlId.Index - 1);
            List<VersionData> versions = e.Versions;
            lock (Lock)
            {
                // When the contents are equivalent, the return leaves the lock and skips the trace
                // and OnDataChanged.
                if (VersionDataCache.CollectionsAreEquivalent(externalIOVersions[flatIndex],
                    versions))
                {
                    return;
                }

                // The message lists each non-null entry as "{Name: CurrentVersion} ".
                traceSource.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate("", (text, version)
                        => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                // The event's list is stored as given, replacing the slot's previous value.
                externalIOVersions[flatIndex] = versions;
            }

            // Raised after the lock is released.
            OnDataChanged();
        }

        private void OnBlacklight1VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            VersionListAssignerControlViewModel control = sender as VersionListAssignerControlViewModel;
            if (control == null)
                return;

            // Blacklight ports use only Index, so Index 1 maps to slot 0.
            int flatIndex = control.ControlId.Index - 1;
            List<VersionData> versions = e.Versions;
            lock (Lock)
            {
                // Unchanged contents return here without tracing or notifying.
                if (VersionDataCache.CollectionsAreEquivalent(blacklight1IOVersions[flatIndex],
                    versions))
                {
                    return;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate("", (text, version)
                        => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                blacklight1IOVersions[flatIndex] = versions;
            }

            OnDataChanged();
        }

        private void OnBlacklight2VersionsReceived(object sender, VersionListValueEventArgs e)
        {
            VersionListAssignerControlViewModel control = sender as VersionListAssignerControlViewModel;
            if (control == null)
                return;

            // Same mapping as the first Blacklight: Index 1 maps to slot 0.
            int flatIndex = control.ControlId.Index - 1;
            List<VersionData> versions = e.Versions;
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(blacklight2IOVersions[flatIndex],
                    versions))
                {
                    return;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate("", (text, version)
                        => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));
                blacklight2IOVersions[flatIndex] = versions;
            }

            // Raised outside the lock, as in the other port handlers.
            OnDataChanged();
        }
    }
}
