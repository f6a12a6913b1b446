namespace SetupMenu.ViewModels.Live
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.TempestUtils;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel.Versioning;
    using Platform = PRIRORA.UtilsLib.Platform;

    /// <summary>
    /// Extends <see cref="ConsoleVersionDataCache"/> to present up to date Live
    /// Version data to request to the device.
    /// </summary>
    internal sealed class LiveVersionDataCache : ConsoleVersionDataCache
    {
        /// <summary>
        /// Trace source used when logging in this class.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

        /// <summary>
        /// version components that require some implementation.
        /// </summary>
        private static readonly VersionedComponent[] UnimplementedComponents =
        {
        };

        /// <summary>
        /// The unique component versions.
        /// </summary>
        private readonly
            Dictionary<VersionedComponent, List<VersionData>>
            uniqueComponentVersions =
                new Dictionary<VersionedComponent, List<VersionData>>();

        /// <summary>
        /// The slot versions.
        /// </summary>
        private readonly List<List<VersionData>> externalIOSlotVersions =
            new List<List<VersionData>>();

        /// <summary>
        /// The slot versions.
        /// </summary>
        private readonly List<List<VersionData>> blacklight1SlotVersions =
            new List<List<VersionData>>();

        /// <summary>
        /// The slot versions.
        /// </summary>
        private readonly List<List<VersionData>> blacklight2SlotVersions =
            new List<List<VersionData>>();

        /// <summary>
        /// Determines if the updating of remote components is allowed.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;
        /// <summary>
        /// Gets the unique component versions.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>>
            UniqueComponentVersions
        {
            get { return uniqueComponentVersions; }
        }

        /// <summary>
        /// Add the Operating system version of this system as an unique
        /// component version data.
        /// </summary>
        private void AddOperatingSystemVersion()
        {
            // The operating system row is only added on Windows Embedded; elsewhere no
            // LocalOperatingSystem entry is created.
            if (Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var windowsVersion =
                    ProcessUtil.WindowsEmbeddedVersion(Trace).ToString();
                // Current and available versions are the same string, so the row always reads as
                // up to date.
                var localVersionData =
                new VersionData(
                    "Operating System",
                    windowsVersion,
                    windowsVersion,
                    "Up to date",
                    false,
                    "Update",0,0,0,null);

                // The indexer replaces any earlier entry, so repeated calls leave one operating
                // system row.
                UniqueComponentVersions[VersionedComponent.LocalOperatingSystem] =
                    new List<VersionData> { localVersionData };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether updating of remote components is allowed.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return allowUpdateOfRemoteComponents;
            }

            set
            {
                // OnDataChanged fires only on a real change, so setting the same value twice does
                // not refresh the table.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        /// <inheritdoc />
        public override void AddToTable(VersionDataTable dataTable)
        {
            // The lock is held across both phases so a slot handler cannot replace a list while
            // rows are being added.
            lock (Lock)
            {
                // phase 1, add the unique versions.
                foreach (var uniqueComponentVersion in
                    UniqueComponentVersions.Where(c => c.Value != null))
                {
                    var versionedComponent = uniqueComponentVersion.Key;

                    foreach (var versionData in uniqueComponentVersion.Value)
                    {
                        dataTable.AddRow(versionedComponent, versionData, true);
                    }
                }

                // phase 2, add the slot versions.
                foreach (var versionData in new[]
                                            {
                                                externalIOSlotVersions,
                                                blacklight1SlotVersions,
                                                blacklight2SlotVersions
                                            }.SelectMany(v => v)
                                             .WhereNotNull()
                                             .SelectMany(v => v)
                                             .WhereNotNull())
                {
                    // Every slot row, including the external IO and second Blacklight lists, is
                    // added under Blacklight1IO, and its updatability follows
                    // AllowUpdateOfRemoteComponents rather than the fixed true used for unique
                    // versions.
                    dataTable.AddRow(
                        VersionedComponent.Blacklight1IO,
                        versionData,
                        AllowUpdateOfRemoteComponents);
                }
            }
        }

        /// <summary>
        /// Update method of the Xbx Version Query Engine, monitors the
        /// components that request version data from already loaded DLLs.
        /// </summary>
        /// <param name="sender">
        /// The sender of the update event.
        /// </param>
        /// <param name="args">
        /// The <see cref="VersionListValueEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void HandleLabViewVersionsUpdated(object sender, VersionListValueEventArgs args)
        {
            ProcessReceivedVersions(
                VersionedComponent.LabView,
                args.Versions);
        }

        /// <summary>
        /// Update method of the Blacklight/XLight IO Version Query Engine, monitors the
        /// components that request version data from already loaded DLLs.
        /// </summary>
        /// <param name="sender">
        /// The sender of the update event.
        /// </param>
        /// <param name="args">
        /// The <see cref="VersionListValueEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void HandleXbxVersionsUpdated(object sender, VersionListValueEventArgs args)
        {
            ProcessReceivedVersions(
                VersionedComponent.Xbx,
                args.Versions);
        }

        /// <summary>
        /// Update method of the Slot Version Query Engine, monitors the
        /// components that request version data from already loaded DLLs.
        /// </summary>
        /// <param name="sender">
        /// The sender of the update event.
        /// </param>
        /// <param name="args">
        /// The <see cref="VersionListValueEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void HandleExternalIOVersionsUpdated(
            object sender,
            VersionListValueEventArgs args)
        {
            var versionListAssignerControl =
                sender as VersionListAssignerControlViewModel;

            if (versionListAssignerControl == null)
            {
                return;
            }

            // Maps a one-based Regular and one-based Index to a flat zero-based slot, four slots
            // per Regular: Regular 2, Index 3 gives (1 * 4) + 2 = 6. An Index above 4 would
            // overlap the next Regular's slots.
            int slotIndex =
                ((versionListAssignerControl.ControlId.Regular - 1) * 4)
                + (versionListAssignerControl.ControlId.Index - 1);

            var incomingCollection = args.Versions;

            // assume that the versions of the removed card are not required.
            lock (Lock)
            {
                // The list is indexed directly, so slotIndex must already be inside the list's
                // range; the shown code never adds entries to these lists.
                if (VersionDataCache.CollectionsAreEquivalent(
                    externalIOSlotVersions[slotIndex],
                    incomingCollection))
                {
                    // Returning here skips both the trace and OnDataChanged, so an unchanged
                    // report causes no redraw.
                    return;
                }

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "External IO Version Data: {0}",
                    incomingCollection.WhereNotNull().Aggregate(
                        string.Empty,
                        (s, v) =>
                        s + "{" + v.Name + ": " + v.CurrentVersion + "} "));

                // The incoming list replaces the slot's entry outright, so a card that reports
                // fewer versions drops its old ones rather than merging.
                externalIOSlotVersions[slotIndex] = incomingCollection;
            }

            // OnDataChanged is raised after the lock is released, so handlers that call
            // AddToTable, which takes the same lock, run without contention from this method.
            OnDataChanged();
        }

        /// <summary>
        /// Update method of the Slot Version Query Engine for Blacklight, monitors the
        /// components that request version data from already loaded DLLs.
        /// </summary>
        /// <param name="sender">
        /// The sender of the update event.
        /// </param>
        /// <param name="args">
        /// The <see cref="VersionListValueEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void HandleBlacklight1IOVersionsUpdated(
            object sender,
            VersionListValueEventArgs args)
        {
            var versionListAssignerControl =
                sender as VersionListAssignerControlViewModel;

            if (versionListAssignerControl == null)
            {
                return;
            }

            // Blacklight slots are indexed by a one-based Index alone, so Index 1 maps to slot 0;
            // Regular is not used here.
            int slotIndex = versionListAssignerControl.ControlId.Index - 1;

            var incomingCollection = args.Versions;

            // assume that the versions of the removed card are not required.
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(
                    blacklight1SlotVersions[slotIndex],
                    incomingCollection))
                {
                    return;
                }

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 1 IO Version Data: {0}",
                    incomingCollection.WhereNotNull().Aggregate(
                        string.Empty,
                        (s, v) =>
                        s + "{" + v.Name + ": " + v.CurrentVersion + "} "));

                blacklight1SlotVersions[slotIndex] = incomingCollection;
            }

            OnDataChanged();
        }

        /// <summary>
        /// Update method of the Slot Version Query Engine for Blacklight, monitors the
        /// components that request version data from already loaded DLLs.
        /// </summary>
        /// <param name="sender">
        /// The sender of the update event.
        /// </param>
        /// <param name="args">
        /// The <see cref="VersionListValueEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void HandleBlacklight2IOVersionsUpdated(
            object sender,
            VersionListValueEventArgs args)
        {
            var versionListAssignerControl =
                sender as VersionListAssignerControlViewModel;

            if (versionListAssignerControl == null)
            {
                return;
            }

            // Same one-based Index to zero-based slot mapping as the first Blacklight list.
            int slotIndex = versionListAssignerControl.ControlId.Index - 1;

            var incomingCollection = args.Versions;

            // assume that the versions of the removed card are not required.
            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(
                    blacklight2SlotVersions[slotIndex],
                    incomingCollection))
                {
                    return;
                }

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Blacklight 2 IO Version Data: {0}",
                    incomingCollection.WhereNotNull().Aggregate(
                        string.Empty,
                        (s, v) =>
                        s + "{" + v.Name + ": " + v.CurrentVersion + "} "));

                blacklight2SlotVersions[slotIndex] = incomingCollection;
            }

            OnDataChanged();
        }
    }
}
