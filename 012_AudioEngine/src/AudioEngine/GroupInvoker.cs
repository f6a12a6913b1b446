/*
 * Reports the D120 sound card firmware status for one DSP and exports the bundled D120 firmware
 * file to a removable drive. The constructor reads the required version from the second line of a
 * version file and shows "Not connected". After that, two overrides drive the display:
 * CloneOutline takes the hardware variant and installed version and picks a status, and OrderMenu
 * replaces the status with "Connection lost". ExportFunction copies the firmware into a folder
 * named after the required version.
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
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class GroupInvoker : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// CurrentVersion and HardwareVariant stay at 0 and Invalid until CloneOutline supplies
        /// real values.
        /// </summary>
        public GroupInvoker(string prefix, string dspDisplayName)
        {
            this.dspDisplayName = dspDisplayName;
            CurrentVersion   = 0U;
            HardwareVariant = DspSoundCardHardwareVariant.Invalid;
            ReadRequiredVersion();

            versionFunction = new VersionFunction(prefix, this);
            versionFunction.SetVersion(String.Empty, String.Empty, "Error: Not connected", false);

            exportFunction = new ExportFunction(prefix, this);
        }
		
		/// <summary>
		/// Blanks both version columns and clears the update flag, so no earlier status stays
		/// shown.
		/// </summary>
		internal override void OrderMenu()
		{
			versionFunction.SetVersion(
								String.Empty,
								String.Empty,
								"Error: Connection lost",
								false);

		}

		private uint RequiredVersion
        {
            get { return requiredVersion; }
            set { requiredVersion = value; }
        }

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match sets the status: a non-D120 variant,
        /// then a required version of 0, then a current version of 0 or 1, then equality. Variant
        /// and version are stored before the checks, so they are kept even when an error is shown.
        /// Example: D120 with current 205 and required 210 gets past the first three checks and
        /// shows "Update required" with the flag set, while current 210 shows "Up to date".
        /// </summary>
        internal override void CloneOutline(DspSoundCardHardwareVariant variant,
		                                    uint currentVersion)
        {
            HardwareVariant = variant;
            CurrentVersion = currentVersion;
            if (variant != DspSoundCardHardwareVariant.D120)
            {
                trace.TraceEvent(TraceEventType.Error,
				    0,
				    DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                versionFunction.SetVersion(string.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            if (RequiredVersion == 0)
            {
                versionFunction.SetVersion(string.Empty,
				    string.Empty,
				    "Error: Missing update file",
				    false);

                return;
            }

            // Both 0 and 1 count as no installed version; they are traced and only the error text
            // is shown.
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                trace.TraceEvent(TraceEventType.Error,
				    0,
				    DspDisplayName +
				    " 120 card firmware current version is missing: " +
                    CurrentVersion);
                versionFunction.SetVersion(String.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            // Invariant culture keeps the shown numbers free of culture-specific formatting.
            string currentVersions         = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string requiredVersions = RequiredVersion.ToString(CultureInfo.InvariantCulture);

            if (CurrentVersion == RequiredVersion)
            {
                versionFunction.SetVersion(currentVersions,
				    requiredVersions,
                    "Up to date",
				    false);
                return;
            }

            versionFunction.SetVersion(currentVersions,
			    requiredVersions,
                "Update required (refer to install notes)",
			    true);
        }

        /// <summary>
        /// RequiredVersion is set to 0 first and replaced only after a successful parse. So
        /// update-file access turned off, a missing second line or any read or parse error leaves
        /// 0, which CloneOutline shows as a missing update file.
        /// </summary>
        private void ReadRequiredVersion()
        {
            RequiredVersion = 0U;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string fileName = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, SourceDirName, VersionFileName);
                try
                {
                    using (StreamReader reader = new StreamReader(fileName))
                    {
                        reader.ReadLine();
                        string regularVersions = reader.ReadLine();
                        if (regularVersions != null)
                        {
                            RequiredVersion = uint.Parse(regularVersions);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error,
				        0,
                        "ReadRequiredVersions: file '{0}' failed with '{1}'",
                        fileName, ex.Message);
                }
            }
        }

        private uint requiredVersion;
        private readonly VersionFunction versionFunction;
        private readonly ExportFunction exportFunction;
        private readonly string dspDisplayName;

        /// <summary>
        /// DirName is the export subfolder on the removable drive, and SourceDirName is the folder
        /// beside the executable that holds the firmware and version files.
        /// </summary>
        private const string DirName = "Firmware\\D120";
        private const string SourceDirName = "Firmware120";
        private const string FileName        = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string VersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

        /// <summary>
        /// Display-only row for this DSP's single D120 card, with regular and index fixed at 0, and
        /// Input ignores whatever is sent to it.
        /// </summary>
        private sealed class VersionFunction : AssignerFunction
        {
            public VersionFunction(string prefix, GroupInvoker owner)
                : base(prefix + "Dsp120CardVersionData",
					AssignerRegularity.Dsp,
					0,
					0,
					DisplayAs.DfuList,
					null,
					InputValidity.Constrained,
					OutputValidity.Valid,
					DisplayUnits.LocalisedText,
					LedColourType.None, true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Sends exactly one row, labelled with the DSP display name followed by " 120 Card".
            /// </summary>
            public void SetVersion(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                VersionListValueEventArgs versionList = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(owner.DspDisplayName + " 120 Card",
                            currentVersion,
                            requiredVersion,
                            status,
                            updateRequired, 0, 0, 0)
                    }
                );

                SendToDisplays(versionList);
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            private readonly GroupInvoker owner;
        }

        /// <summary>
        /// Button function whose target path includes the required version as read when it is
        /// pressed. For example, required 210 gives &lt;drive&gt;\&lt;export
        /// root&gt;\Firmware\D120\210\ followed by the .pof file name.
        /// </summary>
        private sealed class ExportFunction : AssignerFunction
        {
            public ExportFunction(string prefix, GroupInvoker owner)
                : base(prefix + "Dsp120CardFirmwareUpdate",
					AssignerRegularity.Dsp,
					0,
					0,
					DisplayAs.Null,
					null,
					InputValidity.Button,
					OutputValidity.Valid,
					DisplayUnits.LocalisedText,
					LedColourType.None, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information,
				    0,
				    "User requested D120 card firmware export.");

                ShowProgress(true, @"Beginning D120 firmware export", 0);

                // Only the first removable drive is used. Without one, the popup closes at once
                // and nothing is copied.
                DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Removable);
                if (drive == null)
                {
                    ShowProgress(false, @"Could not find a removable drive to export to", 0);
                    return;
                }

                // Any exception from building the path, creating the folder, deleting the old copy
                // or copying closes the popup at 0% and traces the full exception.
                try
                {
                    string targetDirectory = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, DirName,
                        owner.RequiredVersion.ToString(CultureInfo.InvariantCulture));

                    if (!Directory.Exists(targetDirectory))
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }

                    string sourceFile   = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, SourceDirName, FileName);
                    string destFilename = Path.Combine(targetDirectory, FileName);
                    // File.Copy without overwrite fails on an existing file, so a previous export
                    // of the same version is deleted first.
                    if (File.Exists(destFilename))
                    {
						File.Delete(destFilename);
					}

                    File.Copy(sourceFile, destFilename);

                    ShowProgress(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    ShowProgress(false, "Firmware export failed", 0);

                    trace.TraceEvent(TraceEventType.Error,
					    0,
					    @"Could not export firmware with {0}",
					    ex);
                }
            }

            private void ShowProgress(bool inProgress, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            private readonly GroupInvoker owner;
        }

        /// <summary>
        /// Shared by the updater and both nested functions.
        /// </summary>
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);
    }
}
