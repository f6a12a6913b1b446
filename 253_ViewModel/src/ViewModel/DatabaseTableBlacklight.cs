/*
 * Gathers version data for the live console into a version table. A fixed set of components each
 * holds its own version list, while firmware versions reported by external and Blacklight IO ports
 * are kept per port in separate slot lists. The constructor records the operating system version
 * and subscribes handlers. Each handler stores its port's list under the shared lock, skips
 * unchanged lists and signals a data change once the lock is released. AddToTable reads everything
 * under the same lock, and VersionForwardingAssignerControl passes version lists it receives on to
 * a cache's ProcessReceivedVersions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Live;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    /// <summary>
    /// A version data cache for the live console. Additionally, collects the firmware versions of external and Blacklight IO devices.
    /// </summary>
    internal sealed class LiveVersionDataCache : ConsoleVersionDataCache
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveVersionDataCache", SourceLevels.Information);
        bool allowUpdateOfRemoteComponents;

        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions => uniqueComponentVersions;

        /// <summary>
        /// Starts with one empty list per component, so every key exists before any data arrives.
        /// The two backup DSP components are added only when the redundant DSP option is set.
        /// </summary>
        readonly Dictionary<VersionedComponent, List<VersionData>> uniqueComponentVersions =
            new[]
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
            }
                .Concat(Options.Options.SupportsRedundantDsp
                    ? new[] 
                    {
                        VersionedComponent.BackupDspSoftware,
                        VersionedComponent.BackupDsp020CardFirmware
                    }
                    : Enumerable.Empty<VersionedComponent>())
                .ToDictionary(vc => vc, vc => new List<VersionData>());

        /// <summary>
        /// One slot per bulk IO port of all MADI buffer cards, in enumeration order. A slot stays
        /// null until that port reports versions.
        /// </summary>
        readonly List<List<VersionData>> externalIOs = new List<List<VersionData>>();
        /// <summary>
        /// Slots for the ports of the first and second Blacklight MADI view model respectively,
        /// filled the same way as the external slots.
        /// </summary>
        readonly List<List<VersionData>> blacklight1IO = new List<List<VersionData>>();
        readonly List<List<VersionData>> blacklight2IO = new List<List<VersionData>>();

        public LiveVersionDataCache()
        {
            AddOperatingSystemVersion();

            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAVersions;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBVersions;

            // Adding a null slot per subscribed port sizes the list so the handlers can assign by
            // index. The index they compute from ControlId has to fall within the count of slots
            // added here.
            foreach (var device in MadiBufferCardViewModel.All.SelectMany(card => card.BulkIOPorts))
            {
                device.Devices.Firmware.ReceivedVersions += OnExternalIOVersions;
                externalIOs.Add(null);
            }
            // Elements 0 and 1 select the first and second Blacklight view models, and each gets
            // its own slot list and handler.
            foreach (var device in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                device.Devices.Firmware.ReceivedVersions += OnBlacklight1IOVersions;
                blacklight1IO.Add(null);
            }
            foreach (var device in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                device.Devices.Firmware.ReceivedVersions += OnBlacklight2IOVersions;
                blacklight2IO.Add(null);
            }
        }

        void AddOperatingSystemVersion()
        {
            // Only on Windows Embedded is the empty list replaced with a single row. Elsewhere the
            // component keeps its empty list and adds no rows to the table.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                var osVersion = ProcessUtil.WindowsEmbeddedVersion(trace);
                var osVersionData = new VersionData("Operating System", osVersion, osVersion, "Up to date", false);

                UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData> { osVersionData };
            }
        }

        /// <summary>
        /// Passed as the last AddRow argument for every remote IO row, while the fixed components
        /// always pass true.
        /// </summary>
        public bool AllowUpdateOfRemoteComponents
        {
            get { return allowUpdateOfRemoteComponents; }
            set
            {
                // Only a real change raises OnDataChanged, so assigning the current value again
                // signals nothing.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        public override void AddToTable(VersionDataTable dataTable)
        {
            // Holding Lock keeps the IO handlers from replacing slots while they are enumerated,
            // since those handlers write their slots under the same lock.
            lock (Lock)
            {
                // Null lists are skipped, and empty lists simply yield no rows.
                foreach (var versions in UniqueComponentVersions.Where(kvp => kvp.Value != null))
                {
                    var component = versions.Key;
                    foreach (var version in versions.Value)
                    {
                        dataTable.AddRow(component, version, true);
                    }
                }

                // Flattens the three slot lists and then each port's version list. WhereNotNull
                // drops slots no port has filled yet and null entries inside a list, and every
                // remaining version is added under RemoteIO.
                foreach (var version in new[] { externalIOs, blacklight1IO, blacklight2IO }
                    .SelectMany(x => x)
                    .WhereNotNull()
                    .SelectMany(x => x)
                    .WhereNotNull())
                {
                    dataTable.AddRow(VersionedComponent.RemoteIO, version, AllowUpdateOfRemoteComponents);
                }
            }
        }

        void OnInternalAVersions(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }

        void OnInternalBVersions(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        void OnExternalIOVersions(object sender, VersionListValueEventArgs e)
        {
            var controlViewModel = sender as VersionListAssignerControlViewModel;
            if (controlViewModel == null) return;

            // Both ControlId parts are 1-based, with four slots per Regular value. For example,
            // Regular 2 and Index 3 give (2-1)*4 + (3-1) = 6, the seventh slot.
            var cardIndex = (controlViewModel.ControlId.Regular - 1) * 4 + (controlViewModel.ControlId.Index - 1);
            var versions = e.Versions;

            lock(Lock)
            {
                // An equivalent list leaves the slot as it is and returns before tracing and
                // before OnDataChanged. Repeated identical reports therefore cause no change
                // signal.
                if (VersionDataCache.CollectionsAreEquivalent(externalIOs[cardIndex], versions)) return;

                // Logs each non-null entry as {Name: CurrentVersion} followed by a space, starting
                // from an empty string.
                trace.TraceEvent(TraceEventType.Information, 0, "External IO Version Data: {0}", versions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

                externalIOs[cardIndex] = versions;
            }

            // Runs after the lock block has ended, so the change signal is not raised while Lock
            // is held.
            OnDataChanged();
        }

        void OnBlacklight1IOVersions(object sender, VersionListValueEventArgs e)
        {
            var controlViewModel = sender as VersionListAssignerControlViewModel;
            if (controlViewModel == null) return;

            // Only Index is used here, so Index 1 maps to slot 0. The external IO index, by
            // contrast, also uses Regular.
            var blacklightIndex = controlViewModel.ControlId.Index - 1;
            var versions = e.Versions;

            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(blacklight1IO[blacklightIndex], versions)) return;

                trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", versions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

                blacklight1IO[blacklightIndex] = versions;
            }

            OnDataChanged();
        }

        void OnBlacklight2IOVersions(object sender, VersionListValueEventArgs e)
        {
            var controlViewModel = sender as VersionListAssignerControlViewModel;
            if (controlViewModel == null) return;

            // Same mapping and equivalence check as for the first Blacklight, but writing into
            // blacklight2IO.
            var blacklightIndex = controlViewModel.ControlId.Index - 1;
            var versions = e.Versions;

            lock (Lock)
            {
                if (VersionDataCache.CollectionsAreEquivalent(blacklight2IO[blacklightIndex], versions)) return;

                trace.TraceEvent(TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", versions.WhereNotNull().Aggregate("", (x, y) => x + "{" + y.Name + ": " + y.CurrentVersion + "} "));

                blacklight2IO[blacklightIndex] = versions;
            }

            OnDataChanged();
        }
    }

    /// <summary>
    /// An assigner control that passes received versions of a component on to a version data cache.
    /// </summary>
    class VersionForwardingAssignerControl : AssignerControl
    {
        readonly ConsoleVersionDataCache versionCache;
        readonly VersionedComponent component;

        /// <summary>
        /// Registers with the base as irregular, with 0 as the third base argument and the given
        /// index. header is kept as the component that received versions are reported under.
        /// </summary>
        public VersionForwardingAssignerControl(VersionedComponent header, string key, ConsoleVersionDataCache versions, int index = 0)
            : base(key, AssignerRegularity.Irregular, 0, index)
        {
            this.component = header;
            this.versionCache = versions;
        }

        public override void Display(ValueEventArgs e)
        {
            // Arguments of any other type are ignored, so only version lists reach the cache.
            var args = e as VersionListValueEventArgs;
            if (args != null)
            {
                versionCache.ProcessReceivedVersions(component, args.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // nothing to do
        }
    }
}
