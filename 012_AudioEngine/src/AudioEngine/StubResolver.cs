using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TempestProcessUtil = PRIRORA.TempestUtils.ProcessUtil;

namespace AudioEngine
{
    /// <summary>
    ///     Class for looking up DSP version and presenting DSP version data for the DSP 120 card.
    /// </summary>
    internal sealed class StubResolver : DspSoundCardFirmwareUpdater
    {
        #region Fields

        /// <summary>
        /// Export goes to Firmware\D120\&lt;required version&gt;, so images for different versions
        /// sit side by side on the drive.
        /// </summary>
        private const string ExportDirectoryName = @"Firmware\D120";
        private const string UpdateComponentName = "Firmware120";
        private const string UpdateFirmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof";

        private const string VersionFileName =
            "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt"; // File containing text with latest version numbers.

        private uint requiredVersion;

        /// <summary>
        /// Version data shown on UI
        /// </summary>
        private readonly VersionDataFunction versionFunction;

        /// <summary>
        ///     Firmware export function
        /// </summary>
        private readonly FirmwareExportFunction exportFunction;

        private readonly string dspDisplayName;

        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Create a new instance of a Controller DSP 120 card firmware updater function.
        /// </summary>
        public StubResolver(string prefix, string dspDisplayName)
        {
            this.dspDisplayName = dspDisplayName;
            // Starts at 0 so the status is treated as unknown until the first hardware report.
            CurrentVersion = 0;
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.None;

            ReadRequiredVersions();

            versionFunction = new VersionDataFunction(prefix, this);
            // Shown until the first hardware report arrives.
            versionFunction.SetVersion(string.Empty, string.Empty, "Error: Not connected", false);

            exportFunction = new FirmwareExportFunction(prefix, this);
        }

        #endregion Constructors

        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Dsp120CardFirmwareUpdater",
            SourceLevels.Information);

        private uint RequiredVersion
        {
            get => requiredVersion;

            set => requiredVersion = value;
        }

        #endregion Fields

        #region Properties

        private string DspDisplayName => dspDisplayName;

        #endregion Properties

        #region Methods

        /// <summary>
        ///     Determine if a 120 card firmware update function is required and update the method accordingly.
        /// </summary>
        /// <param name="hardwareVariant"> The sound card variant. </param>
        /// <param name="currentMajorMinorVersion"> The current major and minor version. </param>
        internal override void CleanNetwork(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant, uint currentMajorMinorVersion)
        {
            // Stored before the checks so the values stay the same even when an error status is
            // shown.
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentMajorMinorVersion;

            // Only the Dsp120 variant has a firmware file here; any other variant gets an error
            // status.
            if (hardwareVariant != ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Dsp120)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + @" unsupported sound card hardware variant: " + HardwareVariant.ToDescription());

                versionFunction.SetVersion(string.Empty, string.Empty, "Error: No current version", false);

                return;
            }

            // A missing version file is reported before the current version is checked.
            if (RequiredVersion == 0)
            {
                // Can't determine required version
                versionFunction.SetVersion(string.Empty, string.Empty, "Error: Missing update file", false);

                return;
            }

            // Values 0 and 1 are both treated as no valid version being reported.
            if (CurrentVersion == 0 || CurrentVersion == 1) // Accept dodgy version as well
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + @" 120 card firmware current version is missing: " + CurrentVersion);

                versionFunction.SetVersion(string.Empty, string.Empty, "Error: No current version", false);

                return;
            }

            // Invariant culture keeps the number free of culture-specific digits or separators on
            // the display.
            var majorMinorVersionString = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            var requiredVersionString = RequiredVersion.ToString(CultureInfo.InvariantCulture);

            if (CurrentVersion == RequiredVersion)
            {
                versionFunction.SetVersion(majorMinorVersionString, requiredVersionString, "Up to date", false);

                return;
            }

            versionFunction.SetVersion(majorMinorVersionString, requiredVersionString, "Update required (refer to install notes)", true);
        }

        /// <summary>
        ///     Clear the update functionality.
        /// </summary>
        internal override void ViewPlugin()
        {
            // The last known versions are kept, but the row shows only the connection error.
            versionFunction.SetVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        ///     Read D120 required firmware version from file
        /// </summary>
        /// <remarks>
        ///     Reads the versions files and populate the required version member.
        ///     If a valid path is not found then the version is sent as 0.
        /// </remarks>
        private void ReadRequiredVersions()
        {
            // Reset first so any failure below leaves 0, which CleanNetwork reports as a missing
            // update file.
            RequiredVersion = 0;
            if (TempestProcessUtil.AccessUpdateFiles)
            {
                var versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, UpdateComponentName, VersionFileName);
                try
                {
                    using (var versionsFile = new StreamReader(versionFilePath))
                    {
                        // Skip description.
                        versionsFile.ReadLine();

                        // Read Version.
                        var versionString = versionsFile.ReadLine();
                        if (versionString != null)
                        {
                            // Non-numeric or out-of-range text throws and is logged, leaving 0.
                            RequiredVersion = uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"ReadRequiredVersions: file '{0}' failed with '{1}'", versionFilePath, ex.Message);
                }
            }
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        ///     Class for providing version data in the required format for display on the UI.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            #region Fields

            private readonly StubResolver owner;

            #endregion Fields

            #region Constructors

            /// <summary>
            ///     Create a new instance of a Controller DSP 120 subsystem card function.
            /// </summary>
            public VersionDataFunction(string prefix, StubResolver owner)
                : base(
                    string.Format(CultureInfo.CurrentCulture, "{0}Dsp120CardVersionData", prefix),
                    AssignerRegularity.DspProcessCount,
                    0,
                    0,
                    DisplayAs.D120_CARD_VERSION_DATA,
                    null)
            {
                this.owner = owner;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            ///     Update the version, status and update required variables.
            /// </summary>
            public void SetVersion(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                var eventArgs = new VersionListValueEventArgs(new[]
                {
                    new VersionData(owner.DspDisplayName + @" 120 Card", currentVersion, requiredVersion, status, updateRequired, "Update", 0)
                });

                SendToDisplays(eventArgs);
            }

            /// <summary>
            ///     Input is ignored.
            /// </summary>
            /// <param name="e"> The event argument. </param>
            protected override void Input(ValueEventArgs e)
            {
                // This function provides read access only.
            }

            #endregion Methods
        }

        /// <summary>
        ///     Construct a 120 card firmware export function.
        /// </summary>
        private sealed class FirmwareExportFunction : AssignerFunction
        {
            #region Fields

            private readonly StubResolver owner;

            #endregion Fields

            #region Constructors

            /// <summary>
            ///     Construct a 120 card firmware update function.
            /// </summary>
            public FirmwareExportFunction(string prefix, StubResolver owner)
                : base(
                    string.Format(CultureInfo.CurrentCulture, "{0}Dsp120CardFirmwareUpdate", prefix),
                    AssignerRegularity.DspProcessCount,
                    0,
                    0,
                    DisplayAs.D120_CARD_FIRMWARE_UPDATE)
            {
                this.owner = owner;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// The firmware export message will copy the firmware file to a directory "Firmware\D120\RequiredVersion" under the product export directory of the first removable drive found.
            /// </summary>
            /// <param name="e"> The event arguments</param>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");

                GenerateProgressPopup(true, "Beginning D120 firmware export", 0);
                // Only the first removable drive found is used.
                var driveInfo = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
                if (driveInfo == null)
                {
                    GenerateProgressPopup(false, @"Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // With no readable version file this folder is named "0".
                    var destDir = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectoryName,
                        owner.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    var sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, UpdateComponentName, UpdateFirmwareFileName);
                    var destFile = Path.Combine(destDir, UpdateFirmwareFileName);
                    // File.Copy does not overwrite here, so an existing copy is removed first.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }

                    File.Copy(sourceFile, destFile);

                    GenerateProgressPopup(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    GenerateProgressPopup(false, "Firmware export failed", 0);
                    trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            /// <summary>
            ///     Generate a progress popup event with the specified parameters.
            /// </summary>
            /// <param name="canceled"> Cancellation state. </param>
            /// <param name="message"> Progress message. </param>
            /// <param name="percent"> Progress percentage. </param>
            private void GenerateProgressPopup(bool canceled, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(canceled, message, percent));
            }

            #endregion Methods
        }

        #endregion Nested Types
    }
}
