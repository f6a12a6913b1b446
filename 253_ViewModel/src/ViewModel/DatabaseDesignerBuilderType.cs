/*
 * Gathers version data for the console's own components and for remote IO devices, and writes it
 * into a version data table. The constructor builds one list per console component, adding the
 * backup DSP entries only when redundant DSP is supported. It fills in the operating system
 * version, then subscribes to ReceivedVersions on the internal cards, every MADI buffer card port
 * and every port of the first two Blacklight view models. Each handler maps its sender to a slot,
 * and under Lock it replaces the slot only when the data differs, then calls OnDataChanged outside
 * the lock. AddToTable reads everything under the same Lock, so a handler cannot swap a list while
 * it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib;

using VersionData = PRIRORA.NetworkTypes.VersionData;

namespace ViewModel
{
    /// <summary>
    /// Manages getting and keeping track of the version data of the console for display.
    /// </summary>
    internal sealed class DatabaseDesignerBuilderType : ConsoleVersionDataCache
    {
        // Version data of the console's own components, keyed by component.
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;

        // Version data of the remote devices, one entry per external IO port and per port of the two
        // Blacklight connections. An entry stays null until versions for its port have been received.
        private readonly List<List<VersionData>> externalIoVersions;
        private readonly List<List<VersionData>> blacklight1IoVersions;
        private readonly List<List<VersionData>> blacklight2IoVersions;

        // A variable indicating whether the remote IO components may be updated.
        private bool allowUpdateOfRemoteComponents;

        /// <summary>
        /// The three remote lists get one null slot per port, in the order the ports are
        /// enumerated. The handlers index these lists from the sender's ControlId, so only indices
        /// below the number of slots added here are valid; any other index throws
        /// ArgumentOutOfRangeException inside the handler.
        /// </summary>
        public DatabaseDesignerBuilderType()
        {
            var consoleComponents = new[]
            {
                VersionedComponent.WindowsEmbedded, VersionedComponent.ControlSoftware, VersionedComponent.MainDspSoftware,
                VersionedComponent.MainDsp020CardFirmware, VersionedComponent.InternalA, VersionedComponent.InternalB,
                VersionedComponent.External051Card1Firmware, VersionedComponent.External051Card2Firmware,
                VersionedComponent.External051Card3Firmware, VersionedComponent.External051Card4Firmware, VersionedComponent.SyncCardFirmware,
                VersionedComponent.TileFirmware, VersionedComponent.Internal051Card1Firmware, VersionedComponent.Internal051Card2Firmware
            };

            // NoBackupComponents is a static readonly field declared below, but static
            // initialization finishes before any instance constructor runs, so it is never null
            // here.
            var backupComponents = Options.Options.SupportsRedundantDsp
                // Add backup DSP containers.
                ? new[] { VersionedComponent.BackupDspSoftware, VersionedComponent.BackupDsp020CardFirmware }
                : NoBackupComponents;

            // Combine the console container set.
            this.componentVersions =
                consoleComponents.Concat(backupComponents)
                                .ToDictionary(component => component, component => new List<VersionData>());

            // Add the extra containers.
            this.externalIoVersions = new List<List<VersionData>>();
            this.blacklight1IoVersions = new List<List<VersionData>>();
            this.blacklight2IoVersions = new List<List<VersionData>>();

            // Must run after componentVersions is assigned, because it writes through
            // UniqueComponentVersions, which returns that dictionary.
            this.AddOperatingSystemVersion();

            // Add internal card versions.
            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += this.OnInternalAVersionsReceived;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += this.OnInternalBVersionsReceived;

            // Ports are taken card by card, then port by port, which sets the slot order that
            // OnExternalIoVersionsReceived computes from ControlId.
            foreach (var deviceBulkIoPortViewModel in from card in MadiBufferCardViewModel.All from port in card.BulkIOPorts select port)
            {
                deviceBulkIoPortViewModel.Devices.Firmware.ReceivedVersions += this.OnExternalIoVersionsReceived;
                this.externalIoVersions.Add(null);
            }

            // Requires at least two Blacklight view models; with fewer, indexing [0] or [1] throws
            // and construction fails.
            foreach (var port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += this.OnBlacklight1IoVersionsReceived;
                this.blacklight1IoVersions.Add(null);
            }

            foreach (var port in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                port.Devices.Firmware.ReceivedVersions += this.OnBlacklight2IoVersionsReceived;
                this.blacklight2IoVersions.Add(null);
            }
        }

        private static readonly VersionedComponent[] NoBackupComponents = new VersionedComponent[0];

        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => this.componentVersions;

        /// <summary>
        /// Replaces the empty WindowsEmbedded list with a single entry holding the detected
        /// version. On any other system the list stays empty, so AddToTable adds no row for it.
        /// </summary>
        private void AddOperatingSystemVersion()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var windowsEmbeddedVersion = ProcessUtil.WindowsEmbeddedVersion(SeverityTraces.UserActionTrace);
                var windowsEmbeddedVersionData = new VersionData("Operating System", windowsEmbeddedVersion,
                                                                 windowsEmbeddedVersion, "Up to date", false, 0, 0, 0);
                this.UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData>
                {
                    windowsEmbeddedVersionData
                };
            }
        }

        /// <summary>
        /// The setter calls OnDataChanged only on a real change, so assigning the same value twice
        /// notifies once. The value affects only the remote IO rows written by AddToTable.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get { return this.allowUpdateOfRemoteComponents; }
            set
            {
                if (value != this.allowUpdateOfRemoteComponents)
                {
                    this.allowUpdateOfRemoteComponents = value;
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Console component rows are always added with true. Remote IO rows are added with the
        /// current AllowUpdateOfRemoteComponents value instead.
        /// </summary>
        public override void AddToTable(VersionDataTable dataTable)
        {
            lock (Lock)
            {
                // Add the containers.
                foreach (var componentGroup in
                    this.UniqueComponentVersions.Where(componentGroup => componentGroup.Value != null))
                {
                    var component = componentGroup.Key;
                    foreach (var container in componentGroup.Value)
                    {
                        dataTable.AddRow(component, container, true);
                    }
                }

                // Add the extra containers.
                var extra = new[] { this.externalIoVersions, this.blacklight1IoVersions, this.blacklight2IoVersions };
                // Flattens the three slot lists into one sequence, drops slots that are still null
                // because nothing has been received for that port yet, then flattens the version
                // lists and drops null entries. For example, with slots [null, [a, null]] only a
                // remains.
                var containers = extra.SelectMany(versionLists => versionLists)
                                      .WhereNotNull()
                                      .SelectMany(versions => versions)
                                      .WhereNotNull();

                foreach (var container in containers)
                {
                    dataTable.AddRow(VersionedComponent.RemoteIO, container, this.AllowUpdateOfRemoteComponents);
                }
            }
        }

        // Called when version data for an internal A object is delivered.
        private void OnInternalAVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        // Called when version data for an internal B object is delivered.
        private void OnInternalBVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        // Called when version data for the devices on a MADI buffer card port is delivered.
        private void OnExternalIoVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            // Only senders of type VersionListAssignerControlViewModel carry a ControlId. Events
            // from any other sender are ignored.
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }

            // ControlId.Regular and ControlId.Index are 1-based, and each Regular value covers a
            // block of four slots. For example, Regular 2 and Index 3 give (2-1)*4 + (3-1) = 6.
            var containerIndex = (versionListAssignerControlViewModel.ControlId.Regular - 1) * 4
                + (versionListAssignerControlViewModel.ControlId.Index - 1);

            List<VersionData> newVersions = e.Versions;
            List<VersionData> container;
            lock (Lock)
            {
                container = this.externalIoVersions[containerIndex];
                // An unchanged list returns early, so it causes neither a trace entry nor an
                // OnDataChanged call.
                if (VersionDataCache.CollectionsAreEquivalent(container, newVersions))
                {
                    return;
                }

                // Logs each non-null entry as "{Name: CurrentVersion} ", concatenated in list
                // order.
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}",
                                                           newVersions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));

                // Stores the event's own list reference rather than a copy of its entries.
                this.externalIoVersions[containerIndex] = newVersions;
            }

            // Called after the lock is released, and only when the slot was actually replaced.
            this.OnDataChanged();
        }

        /// <summary>
        /// Same compare, trace and store sequence as OnExternalIoVersionsReceived, applied to the
        /// first Blacklight connection's slots.
        /// </summary>
        private void OnBlacklight1IoVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }

            // Only ControlId.Index selects the slot here, and ControlId.Regular is ignored. Index
            // 1 maps to slot 0.
            var containerIndex = versionListAssignerControlViewModel.ControlId.Index - 1;

            List<VersionData> newVersions = e.Versions;
            List<VersionData> container;
            lock (Lock)
            {
                container = this.blacklight1IoVersions[containerIndex];
                // An equivalent list returns early without tracing or notifying.
                if (VersionDataCache.CollectionsAreEquivalent(container, newVersions))
                {
                    return;
                }

                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}",
                                                           newVersions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));

                // The stored reference becomes visible to the next AddToTable call.
                this.blacklight1IoVersions[containerIndex] = newVersions;
            }

            // Notification happens outside the lock, and only after a replacement.
            this.OnDataChanged();
        }

        /// <summary>
        /// Mirrors OnBlacklight1IoVersionsReceived, but writes to blacklight2IoVersions, which was
        /// sized from the second Blacklight view model's ports.
        /// </summary>
        private void OnBlacklight2IoVersionsReceived(object sender, VersionListValueEventArgs e)
        {
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }

            // The slot is the 1-based ControlId.Index minus one, so Index 4 maps to slot 3.
            var containerIndex = versionListAssignerControlViewModel.ControlId.Index - 1;

            List<VersionData> newVersions = e.Versions;
            List<VersionData> container;
            lock (Lock)
            {
                container = this.blacklight2IoVersions[containerIndex];
                // Returns early without tracing or notifying when the received list matches the
                // stored one.
                if (VersionDataCache.CollectionsAreEquivalent(container, newVersions))
                {
                    return;
                }

                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}",
                                                           newVersions.WhereNotNull().Aggregate("", (text, version) => text + "{" + version.Name + ": " + version.CurrentVersion + "} "));

                // Replaces the slot with the event's list, which AddToTable later reads under the
                // same Lock.
                this.blacklight2IoVersions[containerIndex] = newVersions;
            }

            // OnDataChanged is called outside the lock, after the new list has been stored.
            this.OnDataChanged();
        }
    }
}
