namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIConfig;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.IO;
    using PRIRORA.ViewModel.IO.Live;
    using PRIRORA.ViewModel.Versioning;

    /// <summary>
    /// Central cache of the version data of all local and remote (via network) components.
    /// This implementation does not provide for the option that version data for a particular IO device is available
    /// in multiple versions.
    /// </summary>
    internal sealed class ServerEditorActivityService : ConsoleVersionDataCache
    {
        /// <summary>
        /// Whether remote components may be updated.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        /// <summary>
        /// Version sources.
        /// NOTE: WARNING: MUST CORRELATE WITH DeviceFirmware.DeviceTypeAndInstance!!!
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions = Enumerable.Concat(
                      new VersionedComponent[] {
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
                      },
          Options.Options.SupportsRedundantDsp ? new VersionedComponent[] {
                  VersionedComponent.BackupDspSoftware,
                  VersionedComponent.BackupDsp020CardFirmware
                  } : noComponents).ToDictionary(component => component, component => new List<VersionData>());

        private readonly List<List<VersionData>> externalIoVersions = new List<List<VersionData>>();

        private readonly List<List<VersionData>> blacklight1IoVersions = new List<List<VersionData>>();

        private readonly List<List<VersionData>> blacklight2IoVersions = new List<List<VersionData>>();

        /// <summary>
        /// Trace source scoped for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

        /// <summary>
        /// Empty component list, used when redundant DSP is not supported.
        /// </summary>
        private static readonly VersionedComponent[] noComponents = new VersionedComponent[0];

        public ServerEditorActivityService()
        {
            // Runs before any handler is subscribed, so the operating system entry is in place
            // before the first data change.
            this.InsertOperatingSystemVersion();
            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += this.OnInternalAReceivedVersions;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += this.OnInternalBReceivedVersions;

            // Adds one null slot per subscribed port, so each handler can index its slot without
            // checking the count. A null slot means no versions have arrived yet, and AddToTable
            // skips it.
            foreach (var bulkIoPort in MadiBufferCardViewModel.All.SelectMany(c => c.BulkIOPorts))
            {
                bulkIoPort.Devices.Firmware.ReceivedVersions += this.OnExternalIoReceivedVersions;
                this.externalIoVersions.Add(null);
            }

            // Index 0 is the first Blacklight and index 1 the second. Both must exist, or the
            // constructor throws.
            foreach (var bulkIoPort in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                bulkIoPort.Devices.Firmware.ReceivedVersions += this.OnBlacklight1IoReceivedVersions;
                this.blacklight1IoVersions.Add(null);
            }

            foreach (var bulkIoPort in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                bulkIoPort.Devices.Firmware.ReceivedVersions += this.OnBlacklight2IoReceivedVersions;
                this.blacklight2IoVersions.Add(null);
            }
        }

        /// <summary>
        /// Gets unique component versions.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
        {
            get
            {
                return this.componentVersions;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether remote components may be updated.
        /// The value is passed on with the remote IO rows of the version table.
        /// This value is false by default.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return this.allowUpdateOfRemoteComponents;
            }

            set
            {
                // Only a real change raises DataChanged, so setting the same value twice does not
                // republish the table.
                if (value != this.allowUpdateOfRemoteComponents)
                {
                    this.allowUpdateOfRemoteComponents = value;

                    // Raise the event to re-publish all components.
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Enter data into version data table to display version list data on GUI formally.
        /// </summary>
        /// <param name="dataTable">Table to add rows to.</param>
        public override void AddToTable(VersionDataTable dataTable)
        {
            lock (this.Lock)
            {
                // The dictionary is built with an empty list for every key, so a component with no
                // data adds no rows.
                foreach (var element in this.UniqueComponentVersions.Where(category => category.Value != null))
                {
                    var version = element.Key;

                    foreach (var value in element.Value)
                    {
                        // Local components are always passed as updatable. Remote rows instead
                        // follow AllowUpdateOfRemoteComponents.
                        dataTable.AddRow(version, value, true);
                    }
                }

                // Flattens all three port lists, skipping both ports that have no data yet and
                // null entries within a list.
                foreach (var versionData in new[] { this.externalIoVersions, this.blacklight1IoVersions, this.blacklight2IoVersions }.SelectMany(lists => lists).WhereNotNull().SelectMany(list => list).WhereNotNull())
                {
                    // Add remote IO board firmware - mix from valid live data.
                    dataTable.AddRow(VersionedComponent.RemoteIO, versionData, this.AllowUpdateOfRemoteComponents);
                }
            }
        }

        /// <summary>
        /// Updates the InternalA list from the event handler, if the data has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Version list retrieved.</param>
        private void OnInternalAReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        /// <summary>
        /// Updates the InternalB list from the event handler, if the data has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Version list retrieved.</param>
        private void OnInternalBReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            this.ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        /// <summary>
        /// Updates the remote IO board version lists from the event handler, if the data has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Version list retrieved.</param>
        private void OnExternalIoReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // Index across all cards, four ports per card.
            int index = ((assigner.ControlId.Regular - 1) * 4) + (assigner.ControlId.Index - 1);
            var value = e.Versions;

            lock (this.Lock)
            {
                // A repeat of the list already stored returns before the trace and before
                // DataChanged, so unchanged polls never republish the table.
                if (VersionDataCache.CollectionsAreEquivalent(this.externalIoVersions[index], value))
                {
                    return;
                }

                trace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", value.WhereNotNull().Aggregate("", (s, data) => s + "{" + data.Name + ": " + data.CurrentVersion + "} "));
                // The list is stored as received, so the cached entry is the same instance the
                // event carried.
                this.externalIoVersions[index] = value;
            }

            // Raised after the lock is released, so a handler that calls AddToTable can take the
            // lock again without waiting on this method.
            this.OnDataChanged();
        }

        /// <summary>
        /// Updates the first Blacklight's IO version lists from the event handler, if the data has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Version list retrieved.</param>
        private void OnBlacklight1IoReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // One entry per port of the first Blacklight.
            int index = assigner.ControlId.Index - 1;
            var value = e.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.blacklight1IoVersions[index], value))
                {
                    return;
                }

                trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", value.WhereNotNull().Aggregate("", (s, data) => s + "{" + data.Name + ": " + data.CurrentVersion + "} "));
                this.blacklight1IoVersions[index] = value;
            }

            this.OnDataChanged();
        }

        /// <summary>
        /// Updates the second Blacklight's IO version lists from the event handler, if the data has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Version list retrieved.</param>
        private void OnBlacklight2IoReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            var assigner = sender as VersionListAssignerControlViewModel;
            if (assigner == null)
            {
                return;
            }

            // One entry per port of the second Blacklight.
            int index = assigner.ControlId.Index - 1;
            var value = e.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.blacklight2IoVersions[index], value))
                {
                    return;
                }

                trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", value.WhereNotNull().Aggregate("", (s, data) => s + "{" + data.Name + ": " + data.CurrentVersion + "} "));
                this.blacklight2IoVersions[index] = value;
            }

            this.OnDataChanged();
        }

        /// <summary>
        /// Inserts the embedded Windows version into the version datas.
        /// </summary>
        private void InsertOperatingSystemVersion()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var windowsVersion = ProcessUtil.WindowsEmbeddedVersion(trace);
                var embeddedVersion = new VersionData("Operating System", windowsVersion, windowsVersion, "Up to date", false, 0, 0, 0);
                // Replaces the empty list created at construction. Off Windows Embedded the entry
                // stays empty and adds no rows.
                this.UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { embeddedVersion };
            }
        }
    }
}
