/*
 * Gathers version data for the console's local components and its remote IO devices, and writes it
 * into a version table. A dictionary keyed by component holds the fixed set of local components,
 * and three lists hold one version list per bulk IO port for the external MADI cards and for the
 * two Blacklight port groups. The constructor fills in the operating system entry and subscribes
 * to firmware version events. Each handler replaces its stored list under Lock only when the new
 * data differs, then calls OnDataChanged. AddToTable reads everything under the same Lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using Options;

namespace ViewModel {
    /// <summary>
    /// Represents a single set of the device version data for all relevant components in the console that are visible to the viewmodel
    /// </summary>
    /// 
    internal sealed class TeltanexManagerMemoryResolver : ConsoleVersionDataCache
    {
        #region data elements & initialization
        private static readonly SeverityTraceSource SourceCache = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);
        /// <summary>
        /// Decides whether remote IO rows are added to the table as updatable; local component rows
        /// do not depend on it.
        /// </summary>
        private bool _allowUpdateOfRemoteComponents;
        /// <summary>
        /// Concatenated in place of the backup DSP entries when redundant DSP is not supported, so
        /// the dictionary then holds only the base components.
        /// </summary>
        private static readonly VersionedComponent[] EmptyComponents = new VersionedComponent[0];

        /// <summary>
        /// Every listed component starts with an empty list, so indexing any of these keys succeeds
        /// before data arrives. The backup DSP keys exist only if SupportsRedundantDsp is true when
        /// the instance is built. ToDictionary would throw if a component appeared twice.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> _componentVersions = new[]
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
                VersionedComponent.External151Card2Firmware
            }
            .AsEnumerable()
            .Concat(Options.Options.SupportsRedundantDsp ? new[] { VersionedComponent.BackupDspSoftware, VersionedComponent.BackupDsp020CardFirmware } : EmptyComponents)
            .ToDictionary(c => c, _ => new List<VersionData>());

        /// <summary>
        /// Returns the same dictionary instance on every call, so entries written through this
        /// property, as AddOperatingSystemVersion does, are the ones AddToTable enumerates.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions { get { return _componentVersions; } }

        /// <summary>
        /// Holds one slot per external MADI bulk IO port, filled in subscription order. A slot
        /// stays null until that port reports, and the handler addresses it as (Regular - 1) * 4 +
        /// (Index - 1).
        /// </summary>
        private readonly List<List<VersionData>> _externalIOVersions = new List<List<VersionData>>();

        /// <summary>
        /// Holds one slot per bulk IO port of the first Blacklight view model, addressed by
        /// ControlId.Index - 1 and null until that port reports.
        /// </summary>
        private readonly List<List<VersionData>> _blacklight1IOVersions = new List<List<VersionData>>();

        /// <summary>
        /// Same layout as the first Blacklight list, for the ports of the second Blacklight view
        /// model.
        /// </summary>
        private readonly List<List<VersionData>> _blacklight2IOVersions = new List<List<VersionData>>();

        public TeltanexManagerMemoryResolver()
        {
            // Sets the operating system entry before any firmware subscription exists, so no
            // handler can run while it is being written.
            AddOperatingSystemVersion();

            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersionsReceived;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersionsReceived;
            // Each null added here reserves the slot that the handler later assigns by index. A
            // control whose computed index is at or past the port count would make the list
            // indexer throw.
            foreach (var bp in MadiBufferCardViewModel.All.SelectMany(x => x.BulkIOPorts))
            {
                bp.Devices.Firmware.ReceivedVersions += OnExternalIOVersionsReceived;
                _externalIOVersions.Add(null);
            }
            // Indexing [0] here and [1] below needs at least two Blacklight view models, or the
            // constructor throws.
            foreach (var bo in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                bo.Devices.Firmware.ReceivedVersions += OnBlacklight1IOVersionsReceived;
                _blacklight1IOVersions.Add(null);
            }
            foreach (var bn in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                bn.Devices.Firmware.ReceivedVersions += OnBlacklight2IOVersionsReceived;
                _blacklight2IOVersions.Add(null);
            }
        }

        private void AddOperatingSystemVersion()
        {
            // On other platforms the WindowsEmbedded key keeps its empty list, so no operating
            // system row is added.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                string osVersion = ProcessUtil.WindowsEmbeddedVersion(SourceCache);
                var version = new VersionData("Operating System", osVersion, osVersion, "Up to date", false, 0, 0, 0);
                // Replaces the whole list instead of appending to it, so this entry is never
                // duplicated.
                UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { version };
            }
        }
        #endregion data elements & initialization
        #region Properties

        /// <summary>
        /// Sets the level of safety required for performing remote operations that could prove destructive to the console (example: turning off a control surface card)
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return _allowUpdateOfRemoteComponents;
            }
            set
            {
                // Notifies only on a real change, so assigning the current value again raises
                // nothing.
                if (value != _allowUpdateOfRemoteComponents)
                {
                    _allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }
        #endregion Properties

        public override void AddToTable(VersionDataTable dataTable)
        {
            // Holding Lock for the whole read stops the handlers from swapping lists midway
            // through the enumeration.
            lock (Lock)
            {
                foreach (var kvp in UniqueComponentVersions.Where(kvp => null != kvp.Value))
                {
                    VersionedComponent component = kvp.Key;

                    foreach (VersionData version in kvp.Value)
                    {
                        // Local component rows are always marked updatable, unlike the remote IO
                        // rows below.
                        dataTable.AddRow(component, version, true);
                    }
                }

                // Null port slots and null versions are both skipped while flattening. For
                // example, external [null, [a, b]] and Blacklight 1 [[c]] produce rows a, b, c, in
                // list order.
                foreach (var versionData in new List<List<VersionData>>[] { _externalIOVersions, _blacklight1IOVersions, _blacklight2IOVersions }
                    .SelectMany(l => l.WhereNotNull().SelectMany(x => x))
                    .WhereNotNull())
                {
                    dataTable.AddRow(VersionedComponent.RemoteIO, versionData, AllowUpdateOfRemoteComponents);
                }
            }
        }

        /// <summary>
        /// Local internal cards go to the base ProcessReceivedVersions keyed by their component,
        /// not into the per-port lists.
        /// </summary>
        private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        private void OnExternalIOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            // Senders of any other type are ignored, because the slot index comes from the
            // sender's ControlId.
            var control = sender as VersionListAssignerControlViewModel;
            if (null == control)
            {
                return;
            }
            // Packs four ports per card. For example, Regular 2 and Index 3 give (2 - 1) * 4 + (3
            // - 1) = 6.
            int index = (control.ControlId.Regular - 1) * 4 + (control.ControlId.Index - 1);
            var versions = e.Versions;
            lock (Lock)
            {
                // Equivalent data returns before the trace and before OnDataChanged, so repeated
                // identical reports cause no notification.
                if (VersionDataCache.CollectionsAreEquivalent(_externalIOVersions[index], versions))
                {
                    return;
                }
                SourceCache.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", new object[]
                        {
                            versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
                        });
                _externalIOVersions[index] = versions;
            }
            // Called after the lock is released, so listeners do not run while Lock is held.
            OnDataChanged();
        }

        private void OnBlacklight1IOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var control = sender as VersionListAssignerControlViewModel;
            if (null == control)
            {
                return;
            }
            // ControlId.Index is 1-based. Index 1 maps to slot 0.
            int index = control.ControlId.Index - 1;
            var versions = e.Versions;
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(_blacklight1IOVersions[index], versions))
                {
                    return;
                }
                SourceCache.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", new object[]
                        {
                            versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
                        });
                _blacklight1IOVersions[index] = versions;
            }
            OnDataChanged();
        }

        private void OnBlacklight2IOVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var control = sender as VersionListAssignerControlViewModel;
            if (null == control)
            {
                return;
            }
            // Same 1-based mapping as Blacklight 1, but into the second Blacklight list.
            int index = control.ControlId.Index - 1;
            var versions = e.Versions;
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(_blacklight2IOVersions[index], versions))
                {
                    return;
                }
                SourceCache.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", new object[]
                        {
                            versions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} ")
                        });
                _blacklight2IOVersions[index] = versions;
            }
            OnDataChanged();
        }
    }
}
