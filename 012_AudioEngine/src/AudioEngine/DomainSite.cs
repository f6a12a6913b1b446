/*
 * Tracks the firmware state of the D120 DSP sound card; instead of programming the card, it copies
 * the firmware file to a removable drive for the user. The required version is read once in the
 * constructor from a version file, and IncreaseProject compares the version the card reports with
 * it and pushes one status row through VersionDataFunction, while ListMemory shows the connection
 * as lost. A press on FirmwareExportFunction copies the firmware file into a folder named after
 * the required version on the first ready removable drive, reporting through progress popups on
 * the thread that delivers the press.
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
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class Dsp120SoundCardFirmwareUpdater : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Path under the product export root on the removable drive; the required version number
        /// is added as a further folder below it.
        /// </summary>
        private const string ExportDirectoryName = "Firmware\\D120";
        /// <summary>
        /// Folder beside the executable that holds both the firmware file and its version file.
        /// </summary>
        private const string FirmwareDirectoryName = "Firmware120";
        private const string FirmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string VersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";
        private uint requiredVersion;
        private readonly VersionDataFunction versionData;
        private readonly FirmwareExportFunction firmwareExport;
        private readonly string dspDisplayName;

        /// <summary>
        /// The required version is read only here, so a version file changed later is not seen by
        /// this instance; dspDisplayName is set first because ShowVersion labels its row with it.
        /// </summary>
        public Dsp120SoundCardFirmwareUpdater(string namePrefix, string displayName)
        {
            dspDisplayName = displayName;

            CurrentVersion = 0u;
            // Stays Mezz020 until IncreaseProject records the variant the card reports.
            HardwareVariant = DspSoundCardHardwareVariant.Mezz020;

            ReadRequiredVersion();

            versionData = new VersionDataFunction(namePrefix, this);
            versionData.ShowVersion(string.Empty, string.Empty, "Error: Not connected", false);

            firmwareExport = new FirmwareExportFunction(namePrefix, this);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);
        private uint RequiredVersion { get => requiredVersion; set => requiredVersion = value; }
        private string DspDisplayName => dspDisplayName;

        /// <summary>
        /// Records the variant and version, then picks the status row; RequiredVersion is neither
        /// reset nor reread here. Only a D120 card whose version is not 0 or 1 and differs from the
        /// file's version gets the export button enabled. Example: current 7 and required 9 show
        /// "7" and "9" with export enabled.
        /// </summary>
        internal override void IncreaseProject(DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;

            // Only D120 is accepted here. The 020 updater uses the Is020HardwareVariant check
            // instead.
            if (hardwareVariant != DspSoundCardHardwareVariant.D120)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());

                versionData.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            if (RequiredVersion == 0u)
            {
                versionData.ShowVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == 0u
            ||  CurrentVersion == 1u)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " 120 card firmware current version is missing: " + CurrentVersion);

                versionData.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            string currentVersionText  = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string requiredVersionText = RequiredVersion.ToString(CultureInfo.InvariantCulture);
            if (CurrentVersion == RequiredVersion)
            {
                versionData.ShowVersion(currentVersionText, requiredVersionText, "Up to date", false);
            }
            else
            {
                versionData.ShowVersion(currentVersionText, requiredVersionText, "Press and hold button to export update file", true);
            }
        }

        /// <summary>
        /// Only updates the display; HardwareVariant, CurrentVersion and RequiredVersion keep their
        /// last values, and an export still uses that RequiredVersion.
        /// </summary>
        internal override void ListMemory()
        {
            versionData.ShowVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Sets RequiredVersion from the second line of the version file, skipping the first as a
        /// header; it stays 0 when AccessUpdateFiles is false, the file has fewer than two lines,
        /// or reading or parsing throws, which is traced.
        /// </summary>
        private void ReadRequiredVersion()
        {
            RequiredVersion = 0u;

            if (PRIRORA.UtilsLib.ProcessUtil.AccessUpdateFiles)
            {
                string path = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, VersionFileName);
                try
                {
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        streamReader.ReadLine(); //expect header

                        if (streamReader.ReadLine() is string dataLine)
                        {
                            RequiredVersion = uint.Parse(dataLine);
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", path, e.Message);
                }
            }
        }

        private sealed class VersionDataFunction : AssignerFunction
        {
            private readonly Dsp120SoundCardFirmwareUpdater firmwareUpdater;

            public VersionDataFunction(string namePrefix, Dsp120SoundCardFirmwareUpdater updater)
                : base(namePrefix + "Dsp120CardVersionData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                firmwareUpdater = updater;
            }

            /// <summary>
            /// Sends a single row labelled with the display name and " 120 Card"; unlike the 020
            /// row, the variant description is not part of the label.
            /// </summary>
            public void ShowVersion(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                VersionListValueEventArgs versionListValueEventArgs =
                       new VersionListValueEventArgs
                       (
                       new VersionData[]
                           {
                                new VersionData
                                (
                                 firmwareUpdater.DspDisplayName + " 120 Card", 
                                 currentVersion, 
                                 requiredVersion, 
                                 status, 
                                 updateEnabled, 
                                 "Update", 
                                 0, 
                                 0, 
                                 0, 
                                 null
                                )
                           }
                       );

                this.SendToDisplays(versionListValueEventArgs);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Button function that performs the whole export synchronously inside Input, on whatever
        /// thread delivers the press.
        /// </summary>
        private sealed class FirmwareExportFunction : AssignerFunction
        {
            private readonly Dsp120SoundCardFirmwareUpdater firmwareUpdater;

            public FirmwareExportFunction(string namePrefix, Dsp120SoundCardFirmwareUpdater updater)
                : base(namePrefix + "Dsp120CardFirmwareUpdate", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                firmwareUpdater = updater;
            }

            /// <summary>
            /// Builds the folder drive root, ProductExportRootDirName, ExportDirectoryName, then
            /// RequiredVersion, creates it if needed, removes any earlier copy of the firmware file
            /// there and copies the file in from the firmware folder. Example: required version 9
            /// puts the file in a folder named "9" under Firmware\D120 on the drive.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");
                ShowProgress(true, "Beginning D120 firmware export", 0);

                // Uses the first ready removable drive GetDrives returns. If several are attached, the
                // others are ignored.
                DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault( (DriveInfo drive) => drive.DriveType == DriveType.Removable && drive.IsReady );
                if(driveInfo == null)
                {
                    ShowProgress(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // A RequiredVersion of 0 still yields a folder named "0".
                    string exportRoot = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectoryName, firmwareUpdater.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                    if(!Directory.Exists(exportRoot))
                    {
                        Directory.CreateDirectory(exportRoot);
                    }

                    string source = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, FirmwareFileName);
                    string destination = Path.Combine(exportRoot, FirmwareFileName);
                    
                    // File.Copy without the overwrite flag throws when the destination exists, so
                    // the old copy is deleted first.
                    if(File.Exists(destination))
                    {
                        File.Delete(destination);
                    }

                    File.Copy(source, destination);

                    ShowProgress(false, "Firmware export finished", 100);
                }
                catch (Exception exception)
                {
                    ShowProgress(false, "Firmware export failed", 0);
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", exception);
                }
            }

            /// <summary>
            /// Sends a progress popup; the final call of each export passes false with the result
            /// text.
            /// </summary>
            private void ShowProgress(bool inProgress, string message, int percent)
            {
                this.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent, null));
            }
        }
    }
}
