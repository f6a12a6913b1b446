/*
 * Tracks the firmware version of a 120-variant DSP sound card and lets a user copy the matching
 * update image onto a removable drive. The constructor reads the required version once from a text
 * file beside the executable and creates two assigner functions. One pushes a single version row
 * with a status string to displays. The other copies the image when triggered. SelectQueue
 * receives the detected variant and version and picks the status shown, DeleteNetwork reports the
 * connection as lost, and both nested functions read state back through the updater reference
 * passed to them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class PartitionContext : PRIRORA.AudioEngineLib.DspSoundCardFirmwareUpdater
    {
        #region Private Fields

        /// <summary>
        /// Information level, so both the Error events and the Information event raised during
        /// export are recorded.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);
        /// <summary>
        /// Relative folder under the export root on the removable drive; the required version
        /// number is appended below it as a further folder.
        /// </summary>
        private const string ExportDirectory = @"Firmware\D120";
        /// <summary>
        /// Zero means no usable version file was read, which SelectQueue reports as a missing
        /// update file.
        /// </summary>
        private uint requiredVersion;
        private readonly VersionDataFunction versionData;
        private readonly FirmwareExportFunction firmwareExport;
        private readonly string dspDisplayName;
        /// <summary>
        /// Folder beside the executable holding both the firmware image and its version file.
        /// </summary>
        private const string FirmwareDirectory = "Firmware120";
        private const string FirmwareFile = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string VersionFile = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

        #endregion Private Fields

        #region Public constructors

        public PartitionContext(string functionPrefix, string displayName)
        {
            // Set before VersionDataFunction is built, because SendVersionData reads
            // DspDisplayName for the row label on the very next call.
            dspDisplayName = displayName;

            CurrentVersion = 0;
            HardwareVariant = DspSoundCardHardwareVariant.DspEp4Cgx75; // until initialised correctly
            // Read only here, so a changed version file takes effect only in a new instance.
            ReadRequiredVersion();

            versionData = new VersionDataFunction(functionPrefix, this);
            // Publishes a disconnected row so displays show something before SelectQueue is first
            // called.
            versionData.SendVersionData(string.Empty, string.Empty, "Error: Not connected", false);
            firmwareExport = new FirmwareExportFunction(functionPrefix, this);
        }

        #endregion

        #region Private properties

        private uint RequiredVersion
        {
            get => requiredVersion;
            set => requiredVersion = value;
        }

        private string DspDisplayName => dspDisplayName;

        #endregion

        #region Private methods

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: wrong variant, then missing
        /// required version, then missing current version. For example, current 4020 against
        /// required 4021 gives the export prompt with the button enabled, while 4021 against 4021
        /// gives 'Up to date' with it disabled.
        /// </summary>
        internal override void SelectQueue(DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;

            //Bail if it's not the correct hardware version
            if (hardwareVariant != DspSoundCardHardwareVariant.Dsp120)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{DspDisplayName} unsupported sound card hardware variant: {HardwareVariant.ToDescription()}");
                versionData.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            if (RequiredVersion == 0)
            {
                versionData.SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 are treated as no version reported by the card.
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{DspDisplayName} 120 card firmware current version is missing: {CurrentVersion}");
                versionData.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            var currVersionStr = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            var reqVersionStr = RequiredVersion.ToString(CultureInfo.InvariantCulture);
            if (CurrentVersion == RequiredVersion)
            {
                versionData.SendVersionData(currVersionStr, reqVersionStr, "Up to date", false);
            }
            else
            {
                versionData.SendVersionData(currVersionStr, reqVersionStr, "Press and hold button to export update file", true);
            }
        }

        /// <summary>
        /// Only the row changes; CurrentVersion, HardwareVariant and RequiredVersion keep their
        /// last values until the next SelectQueue.
        /// </summary>
        internal override void DeleteNetwork()
        {
            versionData.SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Skips the version file's first line and parses the second, so a file of 'header' then
        /// '4021' yields 4021. Fewer than two lines leaves 0; an unreadable file or a line
        /// uint.Parse rejects, such as '4021x' or '-5', is logged and also leaves 0. Nothing is
        /// read when AccessUpdateFiles is false.
        /// </summary>
        private void ReadRequiredVersion()
        {
            // Reset first so every path that does not reach the parse leaves zero.
            RequiredVersion = 0;

			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				var versionPath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, VersionFile);

				try
				{
					using (var stream = new StreamReader(versionPath))
					{
						stream.ReadLine();
						string currString = stream.ReadLine();
						if (currString != null)
						{
							RequiredVersion = uint.Parse(currString);
						}
					}
				}
				catch (Exception ex)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionPath, ex.Message);
				}
			}
        }

        #endregion Private methods

        #region Private classes
        // ReSharper disable InconsistentNaming

        /// <summary>
        /// Reports current firmware versions and required firmware versions.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            #region Constructors

            public VersionDataFunction(string functionPrefix, PartitionContext updater) :
                base(functionPrefix + "Dsp120CardVersionData", AssignerRegularity.EventRegular, 0, 0, DisplayAs.FirmwareUpdater, null, InputValidity.Parameterless, OutputValidity.ReadOnly, DisplayUnits.None, LedColourType.None, true)
            {
                this.firmwareUpdater = updater;
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Sends a one-entry list whose label is the display name followed by '120 Card';
            /// updateEnabled is passed through as the row's update flag.
            /// </summary>
            public void SendVersionData(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                VersionListValueEventArgs versionList = new VersionListValueEventArgs(new[] 
				{
					new VersionData($"{firmwareUpdater.DspDisplayName} 120 Card",
						currentVersion, requiredVersion, status, updateEnabled, "Update", 0, 0, 0, null)
				});
                SendToDisplays(versionList);
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Left empty: this row only reports and takes no action on input.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }

            #endregion

            #region Private fields

			private readonly PartitionContext firmwareUpdater;

			#endregion
        }

        /// <summary>
        /// Exports the 120 card firmware update file to a removable drive
        /// </summary>
        private sealed class FirmwareExportFunction : AssignerFunction
        {
			#region Constructors

			public FirmwareExportFunction(string functionPrefix, PartitionContext updater) :
                base(functionPrefix + "Dsp120CardFirmwareUpdate", AssignerRegularity.EventRegular, 0, 0, DisplayAs.FirmwareUpdate, null, InputValidity.ZeroNonZero, OutputValidity.ReadOnly, DisplayUnits.None, LedColourType.None, true)
            {
                firmwareUpdater = updater;
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Runs synchronously on the caller's thread. The event arguments are not inspected, so
            /// any input value starts an export.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");

                SendProgress(true, "Beginning D120 firmware export", 0);
                // Takes the first removable drive in the order DriveInfo.GetDrives returns; with
                // several attached, only that one is used.
                var removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);

                if (removableDrive == null)
                {
                    SendProgress(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // With drive 'E:\' and required version 4021 this gives E:\, then the product
                    // export root, then Firmware\D120\4021.
                    var exportDirectory = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectory, firmwareUpdater.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                    if (!Directory.Exists(exportDirectory))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(exportDirectory);
                    }

                    var sourcePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, FirmwareFile);
                    var destinationPath = Path.Combine(exportDirectory, FirmwareFile);

                    // File.Copy without the overwrite flag throws when the target exists, so an
                    // older copy is removed first.
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }

                    File.Copy(sourcePath, destinationPath);
                    SendProgress(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    SendProgress(false, "Firmware export failed", 0);
                    // Any failure in the try block, including a missing source image, ends with a
                    // 0% popup and the full exception in the trace.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Each path through Input ends with inProgress false after the opening call with true.
            /// </summary>
            private void SendProgress(bool inProgress, string message, int percent)
            {
                var progress = new ProgressPopupValueEventArgs(inProgress, message, percent, null);
                SendToDisplays(progress);
            }

			#endregion

            #region Private fields

            private readonly PartitionContext firmwareUpdater;

            #endregion
		}

        // ReSharper restore InconsistentNaming
        #endregion
    }
}
