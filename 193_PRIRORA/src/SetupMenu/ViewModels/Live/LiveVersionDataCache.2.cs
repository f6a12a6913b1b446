/*
 * Gathers version data for remote hardware into one cache and writes it out as rows of a
 * VersionDataTable. The UniqueComponentVersions map holds one list per component, such as the
 * operating system entry. Three lists of lists hold per-slot IO device versions, which event
 * handlers fill as version lists arrive. Writes to these collections and the table build both take
 * the base class Lock, and each real change ends in OnDataChanged so that listeners can rebuild
 * their table.
 */
namespace SetupMenu.ViewModels.Live
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA;
    using PRIRORA.SolraLor.ViewModels.Remotes;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel.IO;
    using PRIRORA.ViewModel.Versioning;

    /// <summary>
    /// An aggregator of the version data of all remote hardware the Dante-Live system can control.
    /// </summary>
    internal sealed class LiveVersionDataCache : ConsoleVersionDataCache
    {
        #region Constant and Static Fields

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);

        /// <summary>
        /// The version components that require the host to be on.
        /// </summary>
        private static readonly VersionedComponent[] hostDependentArray = new VersionedComponent[0];

        #endregion

        #region Fields

        /// <summary>
        /// The unique component versions.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> remoteVersionsMap = new Dictionary<VersionedComponent, List<VersionData>>();
        /// <summary>
        /// Each slot holds one IO unit's version list. A handler overwrites a slot by index, so the
        /// list must already hold an entry at that position before a version event arrives.
        /// </summary>
        private readonly List<List<VersionData>> bulkIo1RemoteVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> bulkIo2RemoteVersions = new List<List<VersionData>>();
        private readonly List<List<VersionData>> generalPurposeIo1RemoteVersions = new List<List<VersionData>>();

        /// <summary>
        /// The allow update of remote components.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique component versions.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => this.remoteVersionsMap;

        #endregion

        #region Methods
        /// <summary>
        /// Runs only on Windows Embedded; elsewhere the map gets no BaseOperatingSystem entry, so
        /// no operating system row appears in the table.
        /// </summary>
        private void SetOperatingSystemVersion()
		{
			if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
			{
				string embeddedVersion = PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(traceSource).ToString();
				// The embedded version is passed in both version positions with an "Up to date"
				// status, so the row never offers an update.
				var osVersionData = new VersionData("Operating System", embeddedVersion, embeddedVersion, "Up to date", false, "Update");

				// Assigning by key replaces any earlier operating system entry instead of adding a
				// second one.
				this.UniqueComponentVersions[VersionedComponent.BaseOperatingSystem] = new List<VersionData> { osVersionData };
			}
		}
        public bool AllowUpdateOfRemoteComponents
        {
            get
            {
                return this.allowUpdateOfRemoteComponents;
            }

            set
            {
                // Notifies only on a real change, so setting the same value twice does not trigger
                // a rebuild. The flag sets the update option on every IO device row.
                if (value != this.allowUpdateOfRemoteComponents)
                {
                    this.allowUpdateOfRemoteComponents = value;
                    this.OnDataChanged();
                }
            }
        }

        

        /// <summary>
        /// Adds to table.
        /// </summary>
        /// <param name="dataTable">
        /// The data table.
        /// </param>
        public override void AddToTable(VersionDataTable dataTable)
        {
            // The lock keeps handlers from replacing a slot while rows are being enumerated.
            lock (this.Lock)
            {
                // Components whose list is null are skipped, while components with lists are added
                // with their update option always enabled.
                var unique =
                    this.UniqueComponentVersions.Where(kvp => kvp.Value != null);

                foreach (var kvp in unique)
                {
                    var component = kvp.Key;

                    foreach (var v in kvp.Value)
                    {
                        dataTable.AddRow(component, v, true);
                    }
                }

                var hostList = new[] { this.bulkIo1RemoteVersions, this.bulkIo2RemoteVersions, this.generalPurposeIo1RemoteVersions };

                // Flattens all three groups into one sequence and drops null slots and null
                // entries at both levels. For example, groups with slots [[a, null], null] and
                // [[b]] produce a, b.
                var all = hostList.SelectMany(l => l).WhereNotNull().SelectMany(v => v).WhereNotNull();

                foreach (var v in all)
                {
                    // Every IO unit row is filed under the same IoDevice component, whichever
                    // group it came from.
                    dataTable.AddRow(VersionedComponent.IoDevice, v, this.AllowUpdateOfRemoteComponents);
                }
            }
        }
        /// <summary>
        /// Forwards the received list to ProcessReceivedVersions under the DefaultGateway
        /// component; the next handler does the same under ClockManager.
        /// </summary>
        private void BintToPanel(object sender, VersionListValueEventArgs args)
        {
            this.ProcessReceivedVersions(VersionedComponent.DefaultGateway, args.Versions);
        }

        private void BintToEngine(object sender, VersionListValueEventArgs args)
        {
            this.ProcessReceivedVersions(VersionedComponent.ClockManager, args.Versions);
        }

        /// <summary>
        /// Handles a change of the external IO version list.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void VersionListValueZFaderControlOnViewModeChangeValue(object sender, VersionListValueEventArgs args)
        {
            // Only events from a version list assigner control carry the ControlId that is needed
            // to find the slot; other senders are ignored.
            var avc = sender as VersionListAssignerControlViewModel;
            if (avc == null)
            {
                return;
            }

            // Maps the 1-based Regular and Index values onto a flat slot index with four slots per
            // Regular value. For example, Regular 2 and Index 3 gives (2-1)*4 + (3-1) = 6.
            var index = (avc.ControlId.Regular - 1) * 4 + (avc.ControlId.Index - 1);
            var list = args.Versions;

            lock (this.Lock)
            {
                // An equivalent list leaves the slot unchanged and returns early, with no trace
                // and no change notification.
                if (VersionDataCache.CollectionsAreEquivalent(this.bulkIo1RemoteVersions[index], list))
                {
                    return;
                }

                // Logs each non-null entry as {Name: CurrentVersion}, for example "{Amp: 1.2}
                // {Dsp: 3.0} ".
                traceSource.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", list.WhereNotNull().Aggregate(string.Empty, (s, v) => s + '{' + v.Name + ": " + v.CurrentVersion + "} "));
                this.bulkIo1RemoteVersions[index] = list;
            }

            // Raised after the lock is released, so listeners run without holding it.
            this.OnDataChanged();
        }

        /// <summary>
        /// Handles a change of the Blacklight 1 IO version list.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void VersionListValueZFaderControlCheckToggle10Value(object sender, VersionListValueEventArgs args)
        {
            var avc = sender as VersionListAssignerControlViewModel;
            if (avc == null)
            {
                return;
            }

            // Unlike the external IO handler, the slot here comes from Index alone, so Index 1
            // maps to slot 0.
            var index = avc.ControlId.Index - 1;
            var list = args.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.bulkIo2RemoteVersions[index], list))
                {
                    return;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", list.WhereNotNull().Aggregate(string.Empty, (s, v) => s + '{' + v.Name + ": " + v.CurrentVersion + "} "));
                this.bulkIo2RemoteVersions[index] = list;
            }

            this.OnDataChanged();
        }

        /// <summary>
        /// Handles a change of the Blacklight 2 IO version list.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void VersionListValueZFaderControlCheckToggle11Value(object sender, VersionListValueEventArgs args)
        {
            // Works like the Blacklight 1 handler, but it stores into the third group, which is
            // tagged "Blacklight 2" in the trace.
            var avc = sender as VersionListAssignerControlViewModel;
            if (avc == null)
            {
                return;
            }

            var index = avc.ControlId.Index - 1;
            var list = args.Versions;

            lock (this.Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(this.generalPurposeIo1RemoteVersions[index], list))
                {
                    return;
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", list.WhereNotNull().Aggregate(string.Empty, (s, v) => s + '{' + v.Name + ": " + v.CurrentVersion + "} "));
                this.generalPurposeIo1RemoteVersions[index] = list;
            }

            this.OnDataChanged();
        }
        #endregion
    }
}
