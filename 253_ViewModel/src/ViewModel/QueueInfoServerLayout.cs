/*
 * Keeps a console version cache that combines fixed per-component version lists with per-port
 * version lists reported by remote IO devices. The constructor seeds the component dictionary and
 * records the Windows Embedded version. It then subscribes to the firmware version events of local
 * IO A and B and of every bulk IO port on the MADI buffer cards and on the first two blacklight
 * MADI view models, reserving a null slot for each port. Each port handler finds its slot from the
 * sender's ControlId, replaces the slot under Lock when the list has changed, and raises
 * OnDataChanged after releasing the lock. AddToTable reads everything under the same Lock to fill
 * a VersionDataTable.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UIFramework.Assigner.Versioning;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel.IO;
    using PRIRORA.ViewModel.IO.Live;
    using PRIRORA.ViewModel.IO.Rack;
    using PRIRORA.ViewModel.Networking;
    using PRIRORA.ViewModel.Versioning;
    using PRIRORA.Severity;
    using Utils;
    using Options;

    /// <summary>
    /// Dynamic ConsoleVersionDataCache that informs on the status of versions of all versioned components.
    /// </summary>
    internal sealed class QueueInfoServerLayout : ConsoleVersionDataCache
    {
        #region Instance Fields

        /// <summary>
        /// Empty array concatenated in place of the backup DSP components when redundant DSP is not
        /// supported, so the dictionary then has no backup entries.
        /// </summary>
        private static readonly VersionedComponent[] noComponents = new VersionedComponent[] { };

        /// <summary>
        /// One list per known component, each starting empty and replaced as a whole, for example
        /// by AddWindowsEmbeddedVersion; the base class reaches it through UniqueComponentVersions.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> componentVersions;
        /// <summary>
        /// Slot i holds the latest list reported by the i-th MADI buffer card port, or null until
        /// that port has reported.
        /// </summary>
        private readonly List<List<VersionData>> externalIOVersions;
        /// <summary>
        /// Same slot scheme as externalIOVersions, for the ports of the first blacklight MADI view
        /// model.
        /// </summary>
        private readonly List<List<VersionData>> blacklight1Versions;
        /// <summary>
        /// Same slot scheme, for the ports of the second blacklight MADI view model.
        /// </summary>
        private readonly List<List<VersionData>> blacklight2Versions;
        /// <summary>
        /// Decides whether remote IO rows are marked updatable in the table; the component rows do
        /// not use it.
        /// </summary>
        private bool allowUpdateOfRemoteComponents;

        #endregion


        #region Constructors
        /// <summary>
        /// Create a new version data cache to be used with the <see cref="VersionDataTable"/> in UI.
        /// </summary>
        public QueueInfoServerLayout()
        {
            #region VersionedComponents for componentVersions.

            // The fixed component set is always present; the two backup DSP entries are appended
            // only when Options.SupportsRedundantDsp is true.
            IEnumerable<VersionedComponent> versionedComponents = new[]
            {
                    VersionedComponent.WindowsEmbedded,
                    VersionedComponent.ControlSoftware,
                    VersionedComponent.MainDspSoftware,
                    VersionedComponent.MainDsp020CardFirmware,

                    VersionedComponent.InternalA,
                    VersionedComponent.InternalB,

                    VersionedComponent.External051Card1Firmware, // In case SX console has 051 cards installed.
                    VersionedComponent.External051Card2Firmware,
                    VersionedComponent.External051Card3Firmware,
                    VersionedComponent.External051Card4Firmware,

                    VersionedComponent.SyncCardFirmware,
                    VersionedComponent.TileFirmware,

                    VersionedComponent.Internal051Card1Firmware, // In case of S3L and System T consoles with internal 051 cards.
                    VersionedComponent.Internal051Card2Firmware
            }.Concat(Options.SupportsRedundantDsp ? new[]
            {
                    VersionedComponent.BackupDspSoftware,
                    VersionedComponent.BackupDsp020CardFirmware
            } : noComponents);

            // ToDictionary throws on a duplicate key, so each component may appear only once in
            // the sequence above.
            this.componentVersions = versionedComponents.ToDictionary(component => component, component => new List<VersionData>());
            
            externalIOVersions = new List<List<VersionData>>(); // 1 List<VersionData> element per external IOSlot
            blacklight1Versions = new List<List<VersionData>>(); // 1 List<VersionData> element per port of blacklight 1.
            blacklight2Versions = new List<List<VersionData>>(); // 1 List<VersionData> element per port of blacklight 2.
            #endregion

            // Must run after componentVersions exists, because it writes through
            // UniqueComponentVersions.
            AddWindowsEmbeddedVersion();

            #region Associate ReceivedVersions event handlers to their callback methods (for local IO components).
            // Reports from local IO A and B go to the base ProcessReceivedVersions under their own
            // component keys rather than into port slots.
            LocalIOViewModel.Instance.InternalA.Firmware.ReceivedVersions += OnInternalAReceivedVersions;
            LocalIOViewModel.Instance.InternalB.Firmware.ReceivedVersions += OnInternalBReceivedVersions;
            #endregion

            #region Associate ReceivedVersions event handlers to their callback methods (for external IO components)

            // Look for installed MADI Buffer Cards which should contain the unique RIDs associated with the external RIDs (up to 4)...
            foreach (var deviceBulkIOPortViewModel in MadiBufferCardViewModel.All.SelectMany(card => card.BulkIOPorts))
            {
                // The subscription and the null placeholder are added together, so the list has
                // exactly one slot per subscribed port, in enumeration order, for
                // OnExternalIOReceivedVersions to index into.
                deviceBulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnExternalIOReceivedVersions;
                externalIOVersions.Add(null);
            }

            // Indexes 0 and 1 require GetAllMadiOnBlacklightViewModels to return at least two view
            // models; ports of the first fill blacklight1Versions.
            foreach (var deviceBulkIOPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[0].BulkIOPorts)
            {
                deviceBulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight1ReceivedVersions;
                blacklight1Versions.Add(null);
            }

            // Ports of the second view model fill blacklight2Versions, one null slot each.
            foreach (var deviceBulkIOPortViewModel in BlacklightPortViewModel.GetAllMadiOnBlacklightViewModels()[1].BulkIOPorts)
            {
                deviceBulkIOPortViewModel.Devices.Firmware.ReceivedVersions += OnBlacklight2ReceivedVersions;
                blacklight2Versions.Add(null);
            }

            #endregion
        }
        #endregion Constructors

        #region ConsoleVersionDataCache (Base Class) Members
        /// <summary>
        /// The base class reads and writes component versions through this property, which returns
        /// the same dictionary instance on every call.
        /// </summary>
        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
        {
            get
            {
                return componentVersions;
            }
        }
        #endregion  
        
#region Private Methods

        private void AddWindowsEmbeddedVersion()
        {
            // When not running on Windows Embedded, the WindowsEmbedded entry keeps its empty list
            // and adds no rows.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                // The one returned string is passed as both version arguments below.
                String windowsVersionString = ProcessUtil.UncheckMethod(PRIRORA.Severity.SeverityTraces.UserActionTrace);

                // Assigns a new list instead of appending, so repeated calls still leave a single
                // row.
                this.UniqueComponentVersions[VersionedComponent.WindowsEmbedded] = new List<VersionData>()
                {
                    new VersionData(
                        "Operating System",
                        windowsVersionString,
                        windowsVersionString,
                        "Up to date",
                        false)
                };
            }
        }
        #endregion Private Methods

        #region Dynamic Cache, and protected access methods/properties

        public bool AllowUpdateOfRemoteComponents
        {

            get
            {
                return allowUpdateOfRemoteComponents;
            }
            set
            {
                // Only a real change raises OnDataChanged, so setting the same value again
                // triggers no refresh.
                if (value != allowUpdateOfRemoteComponents)
                {
                    allowUpdateOfRemoteComponents = value;
                    OnDataChanged();
                }
            }
        }

        #endregion

        #region Public Methods
       /// <Summary>
       /// Add the valued elements of the dictionary and all elements of each list in the version lists to the table.
       /// </Summary>
       public override void AddToTable(VersionDataTable dataTable)
        {
            // This is the same Lock the port handlers take, so no slot can be replaced while rows
            // are being added.
            lock (Lock)
            {
                // Entries with a null list are skipped, while an empty list simply adds no rows.
                foreach (var componentEntry in UniqueComponentVersions.Where(entry => entry.Value != null)) // so ensure there the list has a value.
                {
                    var component = componentEntry.Key;
                    foreach (var versionData in componentEntry.Value)
                    {
                        // Component rows always pass true as the last argument, unlike the remote
                        // IO rows below.
                        dataTable.AddRow(component, versionData, true);
                    }
                }
                // Since the io rid lists can be null for cached items we need to only add the non null elements of the list
                var ioVersionLists = ToolboxOptionsServerLayout.LoadPage(new[] { externalIOVersions, blacklight1Versions, blacklight2Versions }.SelectMany(lists => lists));
                foreach (var versionData in ToolboxOptionsServerLayout.LoadPage(ioVersionLists.SelectMany(versions => versions)))
                {
                    // Every port entry is reported under the single RemoteIO component, with its
                    // updatability taken from AllowUpdateOfRemoteComponents.
                    dataTable.AddRow(VersionedComponent.RemoteIO, versionData, AllowUpdateOfRemoteComponents);
                }
            }
        }
        #endregion

        #region Event Handlers

        private void OnInternalAReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            // No lock or comparison happens here; that is left to ProcessReceivedVersions.
            ProcessReceivedVersions(VersionedComponent.InternalA, e.Versions);
        }      
        private void OnInternalBReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            ProcessReceivedVersions(VersionedComponent.InternalB, e.Versions);
        }

        /// <Summary>
        /// Event to handle displaying changed version data required for remote io updates and component versioning status.
        /// </Summary>
        private void OnExternalIOReceivedVersions(object sender, VersionListValueEventArgs e)
        {

            // Events from any other sender type are ignored.
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }

            // Maps the sender's 1-based Regular and Index to a slot, with four slots per Regular
            // value; for example, Regular 2 and Index 3 give (2-1)*4 + (3-1) = 6. The result must
            // be below the number of slots reserved in the constructor, or the list indexer
            // throws.
            var index = (versionListAssignerControlViewModel.ControlId.Regular - 1) * 4 + (versionListAssignerControlViewModel.ControlId.Index - 1); // IO target ID.

            List<VersionData> newVersions = e.Versions;

            lock (Lock)
            {
                // The slot is null until this port first reports.
                var previousVersions = externalIOVersions[index];
                // An equivalent list leaves the slot unchanged and skips both the trace and the
                // change notification.
                if (VersionDataCache.CollectionsAreEquivalent(previousVersions, newVersions))
                {
                    return;
                }
                // The trace text holds one "{Name: CurrentVersion} " group per non-null entry, so
                // two entries give something like "{A: 1} {B: 2} ".
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "External IO Version Data: {0}", newVersions.WhereNotNull().Aggregate("", (text, versionData) => text + "{" + versionData.Name + ": " + versionData.CurrentVersion + "} "));
                externalIOVersions[index] = newVersions;
            }
            // Raised after the lock is released, so change listeners do not run while Lock is
            // held.
            OnDataChanged();
        }
        private void OnBlacklight1ReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }
            // Blacklight slots depend only on Index; Index 1 maps to slot 0 and Index 3 to slot 2.
            var index = versionListAssignerControlViewModel.ControlId.Index - 1; // 0-based array; IOSlot.index is 1 to 3.

            List<VersionData> newVersions = e.Versions;

            lock (Lock)
            {
                var previousVersions = blacklight1Versions[index];
                // An equivalent list returns early, leaving the slot unchanged and raising no
                // change.
                if (VersionDataCache.CollectionsAreEquivalent(previousVersions, newVersions))
                {
                    return;
                }
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Blacklight 1 IO Version Data: {0}", newVersions.WhereNotNull().Aggregate("", (text, versionData) => text + "{" + versionData.Name + ": " + versionData.CurrentVersion + "} "));                
                blacklight1Versions[index] = newVersions;
            }
            // Raised outside the lock, as in the external IO handler.
            OnDataChanged();
        }
        private void OnBlacklight2ReceivedVersions(object sender, VersionListValueEventArgs e)
        {
            var versionListAssignerControlViewModel = sender as VersionListAssignerControlViewModel;
            if (versionListAssignerControlViewModel == null)
            {
                return;
            }
            // Uses the same Index-only mapping as the first blacklight handler.
            var index = versionListAssignerControlViewModel.ControlId.Index - 1; // 0-based array; IOSlot.index is 1 to 3.

            List<VersionData> newVersions = e.Versions;

            lock (Lock)
            {
                var previousVersions = blacklight2Versions[index];
                // An equivalent list returns early without a trace or a change notification.
                if (VersionDataCache.CollectionsAreEquivalent(previousVersions, newVersions))
                {
                    return;
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Blacklight 2 IO Version Data: {0}", newVersions.WhereNotNull().Aggregate("", (text, versionData) => text + "{" + versionData.Name + ": " + versionData.CurrentVersion + "} "));                
                blacklight2Versions[index] = newVersions;
            }
            // Raised outside the lock, after the slot has been replaced.
            OnDataChanged();
        }
        #endregion Event Handlers
  
    }
  
}
