/*
 * Shows the version status of a 120 DSP sound card and lets a local user export its firmware file
 * to a removable drive. The required version is read once at construction from a version file
 * under the executable directory. ProcessDrive, an override of the DspSoundCardFirmwareUpdater
 * base, receives the hardware variant and current version; the nested VersionFunction then
 * displays one row comparing them. PublishEditor shows a connection-lost row. The nested
 * ExportFunction copies the firmware file into a folder named after the required version on the
 * first removable drive and reports progress through a popup.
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
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;


namespace AudioEngine
{
    /// <summary>
    /// Dsp120Card firmware version display and firmware export facility.
    /// </summary>
    internal sealed class PartitionDesigner : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Destination subfolder on the removable drive, below the product export root;
        /// unpackedFirmwareDir is the source folder beside the executable.
        /// </summary>
        private const string firmwareDir = "Firmware\\D120";
        private const string unpackedFirmwareDir = "Firmware120";
        private const string firmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string firmwareVersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

        private static readonly SeverityTraceSource dspTrace = new SeverityTraceSource(
                                                                                            "Dsp120CardFirmwareUpdater",
                                                                                            SourceLevels.Information);

        /// <summary>
        /// 0 means no required version is known, and ProcessDrive then shows the
        /// missing-update-file error.
        /// </summary>
        private uint requiredVersion;
        private readonly VersionFunction versionFunc;
        private readonly ExportFunction updateFunc;
        private readonly string dspDisplayName;


        public PartitionDesigner(string functionIDRoot, string cardNaming)
        {
            // Assigned before versionFunc is created and used, because VersionFunction.RemoveStub
            // reads DspDisplayName for the row name.
            dspDisplayName = cardNaming;
            CurrentVersion = 0;
            HardwareVariant = DspSoundCardHardwareVariant.NoCard;
            // Read before the functions exist, so an export always uses the value loaded here, or
            // 0 if it could not be read.
            ReadRequiredVersion();
            versionFunc = new VersionFunction(functionIDRoot, this);
            // Initial state until ProcessDrive reports a card.
            versionFunc.RemoveStub(string.Empty, string.Empty, "Error: Not connected", isUpdateAvailable: false);
            updateFunc = new ExportFunction(functionIDRoot, this);
        }

        private uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }
            set
            {
                requiredVersion = value;
            }
        }

        private string DspDisplayName
        {
            get
            {
                return dspDisplayName;
            }
        }


        /// <summary>
        /// Checks run in order: wrong variant, unknown required version, missing current version,
        /// then the comparison. Only the last step shows version numbers, and only a mismatch sets
        /// the update flag. For example, required 5 with current 4 shows "4", "5" and the
        /// update-required text.
        /// </summary>
        internal override void ProcessDrive(DspSoundCardHardwareVariant variant, uint version)
        {
            // Variant and version are stored in the base properties before any check, even when
            // the variant is rejected.
            HardwareVariant = variant;
            CurrentVersion = version;
            if (variant != DspSoundCardHardwareVariant.Dsp120Card)
            {
                dspTrace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                versionFunc.RemoveStub(string.Empty, string.Empty, "Error: No current version", isUpdateAvailable: false);
            }
            else
            {
                if (RequiredVersion == 0)
                {
                    versionFunc.RemoveStub(string.Empty, string.Empty, "Error: Missing update file", isUpdateAvailable: false);
                }
                else
                {
                    // A current version of 1 is treated the same as 0.
                    if (CurrentVersion == 0 || CurrentVersion == 0x00000001)
                    {
                        dspTrace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " 120 card firmware current version is missing: " + CurrentVersion);
                        versionFunc.RemoveStub(string.Empty, string.Empty, "Error: No current version", isUpdateAvailable: false);
                    }
                    else
                    {
                        string currentVersionString = CurrentVersion.ToString(CultureInfo.InvariantCulture);
                        string requiredVersionString = RequiredVersion.ToString(CultureInfo.InvariantCulture);

                        if (CurrentVersion == RequiredVersion)
                        {
                            versionFunc.RemoveStub(
                                                        currentVersionString,
                                                        requiredVersionString,
                                                        "Up to date",
                                                        isUpdateAvailable: false);
                        }
                        else
                        {
                            versionFunc.RemoveStub(
                                                        currentVersionString,
                                                        requiredVersionString,
                                                        "Update required (refer to install notes)",
                                                        isUpdateAvailable: true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any version row with a connection-lost row; the stored variant and version are
        /// left as they were.
        /// </summary>
        internal override void PublishEditor()
        {
            versionFunc.RemoveStub(string.Empty, string.Empty, "Error: Connection lost", isUpdateAvailable: false);
        }


        /// <summary>
        /// Skips the first line and parses the second as the version. RequiredVersion stays 0 if
        /// update files are not accessible, if the file has fewer than two lines, or if reading or
        /// parsing throws, which is traced.
        /// </summary>
        private void ReadRequiredVersion()
        {
            RequiredVersion = 0x00000000;
            if (ProcessUtil.AccessUpdateFiles)
            {
                string versionFile = Path.Combine(ProcessUtil.ExecutableDirectory, unpackedFirmwareDir, firmwareVersionFileName);
                try
                {
                    using (StreamReader reader = new StreamReader(versionFile))
                    {
                        reader.ReadLine();
                        string firmwareVersion = reader.ReadLine();
                        if (firmwareVersion != null)
                            RequiredVersion = uint.Parse(firmwareVersion);
                    }
                }
                catch (Exception ex)
                {
                    dspTrace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionFile, ex.Message);
                }
            }
        }

        #region nested classes

        /// <summary>
        /// Displays the card's current and required firmware versions.
        /// </summary>
        private sealed class VersionFunction : AssignerFunction
        {
            private readonly PartitionDesigner parent;

            public VersionFunction(string processID, PartitionDesigner parent)
                : base(
                processID + "Dsp120CardVersionData",
                AssignerRegularity.Unique,
                parentID: 0,
                myID: 0,
                displayAs: DisplayAs.ExternalDspCardVersion,
                inputValue: null,
                readGetClasses: InputValidity.MustBeRecognised,
                saveValueClasses: OutputValidity.CanOnlyGo2Client,
                displayUnits: DisplayUnits.Unknown,
                ledColourType: LedColourType.None,
                isDfltRevertable: true)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Always sends exactly one row named after the card, even with empty version strings,
            /// so the status text stays visible.
            /// </summary>
            public void RemoveStub(string currentVersion, string requiredVersion, string status, bool isUpdateAvailable)
            {
                VersionListValueEventArgs versionListValueEventArgs = new VersionListValueEventArgs(new VersionData[]
                    {
                        new VersionData(
                            parent.DspDisplayName + " 120 Card",
                            currentVersion,
                            requiredVersion,
                            status,
                            isUpdateAvailable,
                            0,
                            0,
                            0)
                    });
                SendToDisplays(versionListValueEventArgs);
            }

            /// <summary>Input processing method, concrete subclasses should override either this method or, preferably, StoreValid.</summary>
            protected override void Input(ValueEventArgs e)
            { }
        }

        /// <summary>
        /// Trigger that exports the firmware file to a removable drive and displays the progress.
        /// </summary>
        private sealed class ExportFunction : AssignerFunction
        {
            private readonly PartitionDesigner parent;

            public ExportFunction(string processID, PartitionDesigner parent)
                : base(
                processID + "Dsp120CardFirmwareUpdate",
                AssignerRegularity.Unique,
                parentID: 0,
                myID: 0,
                displayAs: DisplayAs.ExternalDspCardFirmwareUpdate,
                inputValue: null,
                readGetClasses: InputValidity.CanOnlyBeLocal,
                saveValueClasses: OutputValidity.CanOnlyGo2Client,
                displayUnits: DisplayUnits.Unknown,
                ledColourType: LedColourType.None,
                isDfltRevertable: true)
            {
                this.parent = parent;
            }

            /// <summary>Input processing method, concrete subclasses should override either this method or, preferably, StoreValid.</summary>
            protected override void Input(ValueEventArgs e)
            {
                // The input value is not inspected; any input starts an export.
                dspTrace.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");
                ShowProgress(true, "Beginning D120 firmware export", 0);
                // Only the first removable drive reported by the system is used.
                DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Removable);
                if (drive == null)
                {
                    ShowProgress(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // For example, with a drive root of E:\ and required version 7, the folder is
                    // E:\ followed by the export root name, Firmware\D120, then 7.
                    string dstDir = Path.Combine(
                        drive.Name,
                        SystemFilePaths.ProductExportRootDirName,
                        firmwareDir,
                        parent.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                    if (!Directory.Exists(dstDir))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(dstDir);
                    }

                    string srcPath = Path.Combine(ProcessUtil.ExecutableDirectory, unpackedFirmwareDir, firmwareFileName);
                    string dstPath = Path.Combine(dstDir, firmwareFileName);
                    if (File.Exists(dstPath))
                    {
                        // File.Copy without the overwrite flag throws when the target exists, so
                        // an older copy is removed first.
                        File.Delete(dstPath);
                    }

                    File.Copy(srcPath, dstPath);
                    ShowProgress(false, "Firmware export finished", 100);
                }
                catch (Exception e1)
                {
                    // Any failure, such as a missing source file, ends the popup with the failure
                    // text and traces the full exception.
                    ShowProgress(false, "Firmware export failed", 0);
                    dspTrace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", e1);
                }
            }


            /// <summary>
            /// Each call sends one progress value to the displays; an export sends a start value
            /// and then exactly one final value.
            /// </summary>
            private void ShowProgress(bool inProgress, string statusMessage, int percentComplete)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, statusMessage, percentComplete));
            }
        }
        #endregion
    }
}
