/*
 * Shows, for each of six D124 card slots on one DSP connection, the card's firmware version
 * against the required version read from a text file beside the executable. It also offers one
 * shared function that copies the D124 firmware image to a removable drive. The constructor reads
 * the required version once, builds one version-display function per slot, and registers a handler
 * that receives a queue holding six card versions. That handler decides, slot by slot, whether
 * each display sends a version row or an empty list. The export function is static, so the first
 * instance creates it and every later connection reuses it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Connection = PRIRORA.AudioEngineLib.Connection;

namespace AudioEngine
{
    internal class BitmapManager
    {
        /// <summary>
        /// Display-only assigner function for one card slot. It ignores its input and only pushes
        /// version rows or an empty list to the displays.
        /// </summary>
        private class OutlineLoader : AssignerFunction
        {
            /// <summary>
            /// The owning manager, used only for its display name in the row label.
            /// </summary>
            private readonly BitmapManager previousName;

            public OutlineLoader(string categoryHeader, int containerInstance, BitmapManager logCount)
                : base(categoryHeader + "DspD124CardVersionData", AssignerRegularity.Array,
                       AssignerRegularityHelper.Min(AssignerRegularity.Array), containerInstance, DisplayAs.Message, null, InputValidity.Absent, OutputValidity.Present, DisplayUnits.None,
                       LedColourType.Colour, true)
            {
                this.previousName = logCount;
            }

            public void CloneCommandAndClonePane()
            {
                // An empty version list clears the slot's row. This is used when the card reported
                // version 0.
                SendToDisplays(new VersionListValueEventArgs());
            }

            public void RegisterBitmapAndClonePane(string categoryHeader, string containerInstance, string logCount, bool versionAvailable)
            {
                // The label joins the connection name, "D124 Card" and the one-based slot. For
                // example, slot index 0 on a connection named Desk reads "Desk D124 Card 1".
                VersionListValueEventArgs vleva = new VersionListValueEventArgs(new[]
                {
                    new VersionData(string.Format("{0} {1} {2}", previousName.optionsInstance, "D124 Card", Index + 1),
                                    categoryHeader, containerInstance, logCount, versionAvailable, 0, 0, 0)
                });

                SendToDisplays(vleva);
            }

            protected override void Input(ValueEventArgs e)
            {}
        }

        /// <summary>
        /// Export function shared by every connection. Pressing it copies the D124 image to a
        /// removable drive and reports progress through a popup.
        /// </summary>
        private class ToolbarLoader : AssignerFunction
        {
            private const string optionsCollection = "Firmware\\D124";

            public ToolbarLoader()
                : base("D124CardFirmwareUpdate", AssignerRegularity.Array,
                       AssignerRegularityHelper.Min(AssignerRegularity.Array), 0, DisplayAs.VoidProgressPopup, null, InputValidity.Logical, OutputValidity.Present, DisplayUnits.None, LedColourType.Colour, true)
            {}

            protected override void Input(ValueEventArgs e)
            {
                categoryHeader.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

                RebuildVectorAndClonePane(true, "Beginning D124 firmware export", 0);

                // Only the first removable drive found is used. With none, the popup reports it
                // and nothing is copied.
                DriveInfo dereferenceContext = DriveInfo.GetDrives().FirstOrDefault(info => info.DriveType == DriveType.Removable);

                if (dereferenceContext == null)
                {
                    RebuildVectorAndClonePane(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    string directoryPath = Path.Combine(dereferenceContext.Name, SystemFilePaths.ExportRootDirName, optionsCollection);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    string sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, containerInstance, versionAvailable);
                    string destFile = Path.Combine(directoryPath, versionAvailable);

                    // File.Copy without overwrite throws when the target exists, so an earlier
                    // export is deleted first.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(sourceFile, destFile);

                    RebuildVectorAndClonePane(false, "Firmware export finished", 100);
                }
                catch (System.Exception ex)
                {
                    // Any failure while creating the folder or copying, such as a missing source
                    // image, ends the popup with a failure and logs the exception.
                    RebuildVectorAndClonePane(false, "Firmware export failed", 0);
                    categoryHeader.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            private void RebuildVectorAndClonePane(bool categoryHeader, string containerInstance, int logCount)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(categoryHeader, containerInstance, logCount));
            }
        }

        private const string
            containerInstance = "Firmware124",
            logCount = "Firmware124_version.txt",
            versionAvailable = "Firmware124.pof";

        /// <summary>
        /// Number of card slots per connection. It sizes the display array and sets how many
        /// versions are read from each queue message.
        /// </summary>
        private const int managerList = 6;
        /// <summary>
        /// Required version from the version file. It is 0 when the file could not be read or
        /// update files are not accessible.
        /// </summary>
        private readonly uint dataInitialized;
        private readonly string optionsInstance;
        private readonly BitmapManager.OutlineLoader[] currentFilter = new BitmapManager.OutlineLoader[managerList];

        /// <summary>
        /// Created by the first instance and reused by all later ones.
        /// </summary>
        private static BitmapManager.ToolbarLoader propStoreCollection;
        private static readonly SeverityTraceSource categoryHeader = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        public BitmapManager(Connection categoryHeader)
        {
            // Read before the handler is registered, so every queue message is compared against
            // one fixed required version.
            dataInitialized = EnableTeltanex();

            optionsInstance = categoryHeader.DisplayName;

            foreach (int index in Enumerable.Range(0, managerList))
            {
                currentFilter[index] = new OutlineLoader(categoryHeader.DspRedundancyRank.ToString(), index, this);
            }

            if (propStoreCollection == null)
            {
                propStoreCollection = new BitmapManager.ToolbarLoader();
            }

            // From here on, each matching message on this connection calls InsertTeltanex.
            categoryHeader.DisconnectPath(63, InsertTeltanex);
        }

        private void InsertTeltanex(QueueLoader categoryHeader)
        {
            foreach (int value in Enumerable.Range(0, managerList))
            {
                // The value is read before any check so that each slot consumes exactly one queue
                // entry. This keeps later slots aligned even when the required version is missing.
                uint positionForStart = categoryHeader.UnregisterResource();

                if (dataInitialized == 0)
                {
                    // firmware file missing or inaccessible
                    currentFilter[value].RegisterBitmapAndClonePane(positionForStart.ToString(CultureInfo.InvariantCulture), "", "Error: Missing update file", false);

                    continue;
                }

                if (positionForStart == 0)
                {
                    // file found but card version not read
                    currentFilter[value].CloneCommandAndClonePane();

                    continue;
                }

                // For example, card 12 against required 14 sets the flag and shows "Update
                // required". Card 14 against 14 shows "Up to date" with no flag.
                bool flag = positionForStart != dataInitialized;

                currentFilter[value].RegisterBitmapAndClonePane(positionForStart.ToString(CultureInfo.InvariantCulture), dataInitialized.ToString(CultureInfo.InvariantCulture),
                                       flag ? "Update required (refer to install notes)" : "Up to date", flag);
            }
        }

        private static uint EnableTeltanex()
        {
            uint versionData = 0;

            // When update files are not accessible, the required version stays 0, and
            // InsertTeltanex shows that as a missing update file.
            if (ProcessUtil.AccessUpdateFiles)
            {
                string nameEntry = Path.Combine(ProcessUtil.ExecutableDirectory, containerInstance, logCount);

                try
                {
                    using (StreamReader descrambler = new StreamReader(nameEntry))
                    {
                        // number on second line
                        descrambler.ReadLine();
                        string prevRevision = descrambler.ReadLine();
                        if (prevRevision != null)
                        {
                            // Only the second line matters. A file with one line leaves 0, and a
                            // non-numeric line throws into the catch below.
                            versionData = UInt32.Parse(prevRevision);
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    categoryHeader.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
                     nameEntry,ex.Message);
                    versionData = 0;
                }
            }

            return versionData;
        }
    }
}
