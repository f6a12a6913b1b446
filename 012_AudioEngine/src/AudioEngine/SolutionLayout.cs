/*
 * Manages the D120 card on one DSP sound card connection. It reads the required firmware version
 * from a text file beside the executable, compares it with the version reported for the card, and
 * shows the outcome as a single version row. The constructor reads the required version and sets
 * up two functions: a display that starts at "Not connected", and an export that copies the D120
 * image to a removable drive. Reported card versions arrive through the PublishDialog override and
 * a lost connection through ShowTemplate, and both only change that one row.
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
    internal sealed class SolutionLayout : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Required version. It is 0 when the file is missing or unreadable, or update files are
        /// not accessible. It also names the export folder.
        /// </summary>
        private uint dataInitialized;
        private readonly SolutionLayout.TextFileType currentFilter;
        private readonly SolutionLayout.TreeNodeContext optionsInstance;
        /// <summary>
        /// Connection name, used as the prefix of the row label.
        /// </summary>
        private readonly string propStoreCollection;

        private const string
            containerInstance = "Firmware\\D120",
            logCount = "Firmware120",
            versionAvailable = "MADIMax_5CGXFC9E7F31C8N_D120.pof",
            managerList = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

        private static readonly SeverityTraceSource categoryHeader = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);

        public SolutionLayout(string categoryHeader, string containerInstance)
        {
            propStoreCollection = containerInstance;

            CurrentVersion = 0;
            HardwareRevision = 0;

            // Read before the functions are created, so any later version report is compared
            // against it.
            PublishContext();

            currentFilter = new SolutionLayout.TextFileType(categoryHeader, this);
            currentFilter.RegisterBitmapAndClonePane("", "", "Error: Not connected", false);

            optionsInstance = new SolutionLayout.TreeNodeContext(categoryHeader, this);
        }

        /// <summary>
        /// Checks run in order: a missing required version first, then a current version of 0 or 1,
        /// which is treated as not read; only other values are compared. For example, current 9
        /// against required 9 is up to date, while 8 against 9 sets the update flag.
        /// </summary>
        internal override void PublishDialog(uint categoryHeader, uint containerInstance)
        {
            HardwareRevision = categoryHeader;
            CurrentVersion = containerInstance;

            if (dataInitialized == 0)
            {
                currentFilter.RegisterBitmapAndClonePane("", "", "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                SolutionLayout.categoryHeader.TraceEvent(TraceEventType.Error, 0, "{0} 120 card firmware current version is missing: {1}", propStoreCollection,
                                                       CurrentVersion);
                currentFilter.RegisterBitmapAndClonePane("", "", "Error: No current version", false);
                return;
            }

            string versionData = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string nameEntry = dataInitialized.ToString(CultureInfo.InvariantCulture);

            if (CurrentVersion == dataInitialized)
            {
                currentFilter.RegisterBitmapAndClonePane(versionData, nameEntry, "Up to date", false);
            }
            else
            {
                currentFilter.RegisterBitmapAndClonePane(versionData, nameEntry,
                                   "Update required (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Shows a row with blank versions and a connection-lost status.
        /// </summary>
        internal override void ShowTemplate()
        {
            currentFilter.RegisterBitmapAndClonePane("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Only the second line of the version file counts. Fewer lines keep 0, and any read or
        /// parse error is logged with 0 kept.
        /// </summary>
        private void PublishContext()
        {
            dataInitialized = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                string nameEntry = Path.Combine(ProcessUtil.ExecutableDirectory, logCount, managerList);

                try
                {
                    using (StreamReader descrambler = new StreamReader(nameEntry))
                    {
                        // number on second line
                        descrambler.ReadLine();
                        string prevRevision = descrambler.ReadLine();
                        if (prevRevision != null)
                        {
                            dataInitialized = UInt32.Parse(prevRevision);
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    categoryHeader.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'",
                     nameEntry,ex.Message);
                }
            }
        }

        /// <summary>
        /// Display-only function for the D120 row. It ignores its input.
        /// </summary>
        private sealed class TextFileType : AssignerFunction
        {
            private readonly SolutionLayout queryToken;

            public TextFileType(string categoryHeader, SolutionLayout containerInstance)
                : base(categoryHeader + "Dsp120CardVersionData", AssignerRegularity.Array, 0,
                       0, DisplayAs.Message, null, InputValidity.Absent, OutputValidity.Present,
                       DisplayUnits.None, LedColourType.Colour, true)
            {
                this.queryToken = containerInstance;
            }

            public void RegisterBitmapAndClonePane(string categoryHeader, string containerInstance, string logCount, bool versionAvailable)
            {
                // The label is the connection name followed by " 120 Card".
                var vleva = new VersionListValueEventArgs(new[] { new VersionData(queryToken.propStoreCollection + " 120 Card", categoryHeader, containerInstance,
                                                              logCount, versionAvailable, 0, 0, 0) });

                SendToDisplays(vleva);
            }

            protected override void Input(ValueEventArgs e)
            {}
        }

        /// <summary>
        /// Export function for this connection. It copies the D120 image and shows progress in a
        /// popup.
        /// </summary>
        private sealed class TreeNodeContext : AssignerFunction
        {
            private readonly SolutionLayout rootPath;

            public TreeNodeContext(string categoryHeader, SolutionLayout containerInstance)
                : base(categoryHeader + "Dsp120CardFirmwareUpdate", AssignerRegularity.Array, 0,
                       0, DisplayAs.VoidProgressPopup, null, InputValidity.Logical,
                       OutputValidity.Present, DisplayUnits.None, LedColourType.Colour, true)
            {
                this.rootPath = containerInstance;
            }

            protected override void Input(ValueEventArgs e)
            {
                categoryHeader.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");

                RebuildVectorAndClonePane(true, "Beginning D120 firmware export", 0);

                // Only the first removable drive is used. Without one, the export stops after
                // reporting it.
                DriveInfo dereferenceContext = DriveInfo.GetDrives().FirstOrDefault(info => info.DriveType == DriveType.Removable);

                if (dereferenceContext == null)
                {
                    RebuildVectorAndClonePane(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // The target folder ends with the required version. For example, required 7
                    // exports under the drive root, then ExportRootDirName, then Firmware\D120\7,
                    // so exports of different versions stay apart.
                    string directoryPath = Path.Combine(dereferenceContext.Name, SystemFilePaths.ExportRootDirName, containerInstance,
                                                        rootPath.dataInitialized.ToString(CultureInfo.InvariantCulture));
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    string sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, logCount, versionAvailable);
                    string destFile = Path.Combine(directoryPath, versionAvailable);

                    // Deleted first because File.Copy without overwrite fails when the target
                    // exists.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(sourceFile, destFile);

                    RebuildVectorAndClonePane(false, "Firmware export finished", 100);
                }
                catch (System.Exception ex)
                {
                    // Any failure, such as a missing source image or a drive that cannot be
                    // written, ends the popup with a failure and logs the exception.
                    RebuildVectorAndClonePane(false, "Firmware export failed", 0);
                    categoryHeader.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            private void RebuildVectorAndClonePane(bool categoryHeader, string containerInstance, int logCount)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(categoryHeader, containerInstance, logCount));
            }
        }
    }
}
