/*
 * Holds version data for consoles whose card counts vary, keyed by a fixed set of components
 * declared up front. The base class reaches that set through UniqueComponentVersions. When
 * versions are received, it checks the set, swaps in each component's new list under the shared
 * Lock, and signals a data change. On construction the operating system version is recorded when
 * running on Windows Embedded. AddToTable later copies every stored entry into a VersionDataTable
 * under the same lock.
 */
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// For use by Broadcast and Tornado Consoles with variable card counts.
    /// </summary>
    public class BroadcastVersionDataCache : ConsoleVersionDataCache
    {
        #region Fields

        /// <summary>
        /// Every listed component starts with an empty list. Only these keys are accepted, because
        /// the base class throws ArgumentException for any component missing here. For example,
        /// adding a seventh external card would need its enum value added to this list.
        /// </summary>
        private readonly Dictionary<VersionedComponent, List<VersionData>> m_uniqueComponentVersions = new[]
        {
            VersionedComponent.WindowsEmbedded,
            VersionedComponent.ControlSoftware,
            VersionedComponent.MeterBridgeSoftware,
            VersionedComponent.MainDspSoftware,
            VersionedComponent.BackupDspSoftware,
            VersionedComponent.TileFirmware,
            VersionedComponent.KvmCardFirmware,
            VersionedComponent.MainDsp120CardFirmware,
            VersionedComponent.BackupDsp120CardFirmware,
            VersionedComponent.External151Card1Firmware,
            VersionedComponent.External151Card2Firmware,
            VersionedComponent.External151Card3Firmware,
            VersionedComponent.External151Card4Firmware,
            VersionedComponent.External151Card5Firmware,
            VersionedComponent.External151Card6Firmware,
            VersionedComponent.MainDspD124Card1Firmware,
            VersionedComponent.MainDspD124Card2Firmware,
            VersionedComponent.MainDspD124Card3Firmware,
            VersionedComponent.MainDspD124Card4Firmware,
            VersionedComponent.MainDspD124Card5Firmware,
            VersionedComponent.MainDspD124Card6Firmware,
            VersionedComponent.BackupDspD124Card1Firmware,
            VersionedComponent.BackupDspD124Card2Firmware,
            VersionedComponent.BackupDspD124Card3Firmware,
            VersionedComponent.BackupDspD124Card4Firmware,
            VersionedComponent.BackupDspD124Card5Firmware,
            VersionedComponent.BackupDspD124Card6Firmware,
            VersionedComponent.SyncCardFirmware,
            VersionedComponent.SyncCardCoreFirmware
        }.ToDictionary(c => c, c => new List<VersionData>());

        private static readonly SeverityTraceSource s_log = new GuiSeverityTraceSource("BroadcastVersionDataCache", System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Constructors

        public BroadcastVersionDataCache()
        {
            // Instance field initializers run before this body, so the dictionary already exists
            // when the virtual UniqueComponentVersions is read during the call.
            AddWindowsEmbeddedVersion();
        }
        #endregion

        #region Properties

        protected override Dictionary<VersionedComponent, List<VersionData>> UniqueComponentVersions
        {
            get
            {
                return m_uniqueComponentVersions;
            }
        }
        #endregion

        #region Methods

        private void AddWindowsEmbeddedVersion()
        {
            // On other platforms, WindowsEmbedded keeps its initial empty list and contributes no
            // rows.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                string version = ProcessUtil.WindowsEmbeddedVersion(s_log).ToString();
                // The same version string is passed in both version positions, alongside the fixed
                // "Up to date" and "Update" texts.
                var data = new VersionData("Operating System",
                                           version,
                                           version,
                                           "Up to date",
                                           false,
                                           "Update");

                // Goes through the same path as network-received versions, so a repeat with an
                // equivalent list is ignored and a change raises the data-changed notification.
                ProcessReceivedVersions(VersionedComponent.WindowsEmbedded, new List<VersionData> { data });
            }
        }

        public override void AddToTable(VersionDataTable dataTable)
        {
            // This is the same lock the base class holds while replacing a component's list, so
            // the table never mixes an old and new list mid-swap.
            lock (Lock)
            {
                // Components whose list has been set to null are skipped rather than iterated.
                foreach (KeyValuePair<VersionedComponent, List<VersionData>> kvp in UniqueComponentVersions.Where(pair => pair.Value != null))
                {
                    VersionedComponent component = kvp.Key;
                    foreach (VersionData version in kvp.Value)
                    {
                        // One row per VersionData. For example, a component holding two entries
                        // adds two rows, both tagged with that component and passed true.
                        dataTable.AddRow(component, version, true);
                    }
                }
            }
        }
        #endregion
    }
}
