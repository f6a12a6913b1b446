/*
 * Keeps the version rows for the live console: a fixed set of local components, plus remote IO
 * devices reached through MADI buffer card and Blacklight bulk IO ports. The constructor seeds the
 * operating system row and subscribes to each source's ReceivedVersions event. Internal A and B
 * lists go to the inherited ProcessReceivedVersions, while each remote port's list is stored in
 * its own slot. Slot writes and AddToTable both take the inherited Lock, and every accepted change
 * raises OnDataChanged. Remote rows are marked updatable only while AllowUpdateOfRemoteComponents
 * is set.
 */
namespace ViewModel
{
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.UtilsLib;

    public sealed class LiveVersionDataCache : PRIRORA.ViewModel.Versioning.ConsoleVersionDataCache
    {
        /// <summary>
        /// Backs AllowUpdateOfRemoteComponents. AddToTable passes it as the update flag of every
        /// remote IO row, while every local component row is passed true.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        private static readonly PRIRORA.Severity.SeverityTraceSource
            Tracer = new PRIRORA.Severity.SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

        /// <summary>
        /// Empty sequence concatenated in place of the backup DSP components when redundant DSP is
        /// not supported, so the dictionary then has no backup keys.
        /// </summary>
        private static readonly PRIRORA.ViewModel.Versioning.VersionedComponent[] NoComponents =
            new PRIRORA.ViewModel.Versioning.VersionedComponent[0];

        /// <summary>
        /// One entry per local component, each starting with an empty list. Backup DSP keys are
        /// added only if Options.Options.SupportsRedundantDsp is true when the instance is created.
        /// The initializer runs before the constructor body, so AddOperatingSystemVersion can
        /// replace the WindowsEmbedded list.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<PRIRORA.ViewModel.Versioning.VersionedComponent,
            System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>> uniqueComponentVersions =
            new PRIRORA.ViewModel.Versioning.VersionedComponent[]
                {
                    PRIRORA.ViewModel.Versioning.VersionedComponent.WindowsEmbedded,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.ControlSoftware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.MainDspSoftware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.MainDsp020CardFirmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.InternalA,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.InternalB,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External051Card1Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External051Card2Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External051Card3Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External051Card4Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.SyncCardFirmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.SyncCardCoreFirmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.TileFirmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.Internal051Card1Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.Internal051Card2Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External151Card1Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.External151Card2Firmware,
                    PRIRORA.ViewModel.Versioning.VersionedComponent.MainDspBrooklynSoftware
                }.Concat(
                    Options.Options.SupportsRedundantDsp
                        ? new[]
                              {
                                  PRIRORA.ViewModel.Versioning.VersionedComponent.BackupDspSoftware,
                                  PRIRORA.ViewModel.Versioning.VersionedComponent.
                                      BackupDsp020CardFirmware
                              }
                        : NoComponents).
                ToDictionary(component => component, component => new System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>());

        /// <summary>
        /// One slot per MADI buffer card bulk IO port, added in constructor order. A slot stays
        /// null until that port first reports, and AddToTable skips null slots.
        /// </summary>
        private readonly
            System.Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>> externalIOVersions =
                new System.Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>>();

        /// <summary>
        /// Slots for the bulk IO ports of the first Blacklight view model, indexed by
        /// ControlId.Index minus one.
        /// </summary>
        private readonly
            System.Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>> blacklight1Versions = new System.
            Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>>();

        /// <summary>
        /// Same layout as blacklight1Versions, for the second Blacklight view model.
        /// </summary>
        private readonly
            System.Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>>
                blacklight2Versions = new
                              System.Collections.Generic.List<System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>>();

        /// <summary>
        /// Hands the base class this instance's dictionary, so inherited members and AddToTable
        /// work on the same map.
        /// </summary>
        protected override
            System.Collections.Generic.Dictionary<PRIRORA.ViewModel.Versioning.VersionedComponent, System.Collections.Generic.
            List<PRIRORA.NetworkTypes.VersionData>> UniqueComponentVersions
        {
            get
            {
                return uniqueComponentVersions;
            }
        }

        #region Constructor & Helpers

        public LiveVersionDataCache()
        {
            AddOperatingSystemVersion();
            PRIRORA.ViewModel.IO.LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions +=
                OnInternalAVersionsReceived;
            PRIRORA.ViewModel.IO.LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions +=
                OnInternalBVersionsReceived;

            // Each port adds exactly one null slot, so the slot count matches the number of
            // subscribed ports. OnExternalIOVersionsReceived later indexes this list by card and
            // port.
            foreach (var port in PRIRORA.ViewModel.IO.MadiBufferCardViewModel.All.SelectMany(card => card.BulkIOPorts)
                                                                      )
            {
                port.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
                externalIOVersions.Add(null);
            }

            // Requires at least two Blacklight view models, because indexing [0] and [1] throws if
            // fewer exist.
            foreach (var port in PRIRORA.ViewModel.IO.BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].
                         BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight1VersionsReceived;
                blacklight1Versions.Add(null);
            }
            foreach (var port in PRIRORA.ViewModel.IO.BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].
                         BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += OnBlacklight2VersionsReceived;
                blacklight2Versions.Add(null);
            }
        }

        private void AddOperatingSystemVersion()
        {
            // Off Windows Embedded nothing is set, so the WindowsEmbedded list stays empty and
            // AddToTable adds no operating system row.
            if (PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var version = PRIRORA.UtilsLib.ProcessUtil.WindowsEmbeddedVersion(Tracer).ToString();
                // The same version string is passed twice, together with the fixed "Up to date"
                // text. This row is built once here and is not refreshed by this class.
                var versionData = new PRIRORA.NetworkTypes.VersionData(
                    "Operating System",
                    version,
                    version,
                    "Up to date",
                    false,
                    "Update",
                    0,
                    0,
                    0);
                // Replaces the whole list, so this component holds exactly one row.
                UniqueComponentVersions[PRIRORA.ViewModel.Versioning.VersionedComponent.
                    WindowsEmbedded] =
                    new System.Collections.Generic.List<PRIRORA.NetworkTypes.VersionData>
                        {
                            versionData
                        };
            }
        }
        #endregion

        #region Data Events

        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return allowUpdateOfRemoteComponents;
            }

            set
            {
                // Only a real change raises OnDataChanged; assigning the same value again does
                // nothing.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        public override void AddToTable(
            PRIRORA.UIFramework.Assigner.Versioning.VersionDataTable dataTable)
        {
            // The lock is held for both passes, so no handler in this class can swap a slot while
            // rows are being added.
            lock (Lock)
            {
                // Local rows come first, in dictionary order, each passed with true as its update
                // flag. An entry whose list is null is skipped.
                foreach (
                    var pair in
                        UniqueComponentVersions.Where(
                            entry => entry.Value != null))
                {
                    var component = pair.Key;
                    foreach (var versionData in pair.Value)
                    {
                        dataTable.AddRow(component, versionData, true);
                    }
                }

                // Flattens the external slots, then the Blacklight 1 slots, then the Blacklight 2
                // slots. It drops null slots and null entries inside a list, and adds each
                // remaining entry as a RemoteIO row.
                foreach (
                    var versionData in
                        new[] { externalIOVersions, blacklight1Versions, blacklight2Versions }.SelectMany(
                            lists => lists).WhereNotNull().
                            SelectMany(versions => versions).WhereNotNull())
                {
                    dataTable.AddRow(
                        PRIRORA.ViewModel.Versioning.VersionedComponent.RemoteIO,
                        versionData,
                        AllowUpdateOfRemoteComponents);
                }
            }
        }
        #endregion

        #region Version Cache Events

        private void OnInternalAVersionsReceived(
            object sender, PRIRORA.NetworkTypes.VersionListValueEventArgs args)
        {
            // Internal A and B lists go straight to the inherited ProcessReceivedVersions, keyed
            // by their component. Remote ports use slots instead.
            ProcessReceivedVersions(
                PRIRORA.ViewModel.Versioning.VersionedComponent.InternalA, args.Versions);
        }

        private void OnInternalBVersionsReceived(
            object sender, PRIRORA.NetworkTypes.VersionListValueEventArgs args)
        {
            ProcessReceivedVersions(
                PRIRORA.ViewModel.Versioning.VersionedComponent.InternalB, args.Versions);
        }

        private void OnExternalIOVersionsReceived(
            object sender, PRIRORA.NetworkTypes.VersionListValueEventArgs args)
        {
            // Reports from any sender that is not a VersionListAssignerControlViewModel are
            // ignored, because the slot index comes from its ControlId.
            var control = sender as PRIRORA.ViewModel.Versioning.VersionListAssignerControlViewModel;
            if (control == null)
            {
                return;
            }
            // Each regular has four slots. For example, Regular 2 and Index 3 give (2 - 1) * 4 +
            // (3 - 1) = 6. An index past the slots added in the constructor makes the list indexer
            // throw.
            var index = ((control.ControlId.Regular - 1) * 4) + (control.ControlId.Index - 1);
            var versions = args.Versions;
            lock (Lock)
            {
                // An equivalent list leaves the slot as it is and returns without raising
                // OnDataChanged, so repeated identical reports cause no refresh.
                if (
                    PRIRORA.UIFramework.Assigner.Versioning.VersionDataCache.CollectionsAreEquivalent(
                        externalIOVersions[index], versions))
                {
                    return;
                }
                // Logs one "{Name: CurrentVersion} " fragment for each non-null entry.
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "External IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate(
                        "",
                        (text, version) => text + "{" + version.Name + ": "
                                           + version.CurrentVersion + "} "));
                externalIOVersions[index] = versions;
            }
            // Raised after the lock is released, so listeners do not run while it is held.
            OnDataChanged();
        }

        private void OnBlacklight1VersionsReceived(
            object sender, PRIRORA.NetworkTypes.VersionListValueEventArgs args)
        {
            var control = sender as PRIRORA.ViewModel.Versioning.VersionListAssignerControlViewModel;
            if (control == null)
            {
                return;
            }
            // Blacklight ports map by port only; for example, Index 1 gives slot 0.
            var index = control.ControlId.Index - 1;
            var versions = args.Versions;
            lock (Lock)
            {
                // Uses the same equivalence check, log and store as the external IO handler.
                if (
                    PRIRORA.UIFramework.Assigner.Versioning.VersionDataCache.CollectionsAreEquivalent(
                        blacklight1Versions[index], versions))
                {
                    return;
                }
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 1 IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate(
                        "",
                        (text, version) => text + "{" + version.Name + ": "
                                           + version.CurrentVersion + "} "));
                blacklight1Versions[index] = versions;
            }
            OnDataChanged();
        }

        private void OnBlacklight2VersionsReceived(
            object sender, PRIRORA.NetworkTypes.VersionListValueEventArgs args)
        {
            var control = sender as PRIRORA.ViewModel.Versioning.VersionListAssignerControlViewModel;
            if (control == null)
            {
                return;
            }
            var index = control.ControlId.Index - 1;
            var versions = args.Versions;
            lock (Lock)
            {
                // Uses the same equivalence check, log and store, against the second Blacklight's
                // slots.
                if (
                    PRIRORA.UIFramework.Assigner.Versioning.VersionDataCache.CollectionsAreEquivalent(
                        blacklight2Versions[index], versions))
                {
                    return;
                }
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 2 IO Version Data: {0}",
                    versions.WhereNotNull().Aggregate(
                        "",
                        (text, version) => text + "{" + version.Name + ": "
                                           + version.CurrentVersion + "} "));
                blacklight2Versions[index] = versions;
            }
            OnDataChanged();
        }
        #endregion
    }
}
