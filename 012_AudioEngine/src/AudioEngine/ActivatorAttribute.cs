/*
 * Reports the firmware state of a 120 card and lets the user copy its firmware image to a
 * removable drive. The constructor reads the required version once from a text file beside the
 * executable and sends an initial "Not connected" row. SaveStore then stores the card's reported
 * revision and version and sends a row comparing them, while ToggleContext resets the row.
 * FirmwareExport copies the image into a folder named after the required version on any input.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AudioEngine
{
    internal sealed class ActivatorAttribute : PRIRORA.AudioEngineLib.DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Relative folder under the export root on the removable drive; the export appends the
        /// required version as one more folder level.
        /// </summary>
        private const string ExportDirectory = "Firmware\\D120";
        /// <summary>
        /// Folder beside the executable holding both the version text file and the firmware image.
        /// </summary>
        private const string FirmwareDirectory = "Firmware120";
        private const string FirmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string VersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);

        /// <summary>
        /// Stays 0 when the version file is absent, unreadable or unparsable, and SaveStore treats
        /// 0 as a missing update file.
        /// </summary>
        private uint requiredVersion;

        private readonly VersionDisplay versionDisplay;

        private readonly FirmwareExport firmwareExport;

        private readonly string displayName;

        public ActivatorAttribute(string tag, string displayName)
        {
            this.displayName = displayName;
            this.CurrentVersion = 0;
            this.HardwareRevision = 0;
            // Runs only here, so a changed version file is not picked up until a new instance is
            // built.
            this.ReadRequiredVersions();
            this.versionDisplay = new VersionDisplay(tag, this);
            this.versionDisplay.ConnectStubAndDisconnectNetwork("", "", "Error: Not connected", false);
            this.firmwareExport = new FirmwareExport(tag, this);
        }

        internal override void SaveStore(uint hardwareRevision, uint currentVersion)
        {
            this.HardwareRevision = hardwareRevision;
            this.CurrentVersion = currentVersion;

            // Checked before the current version, so a missing update file is reported even when
            // the card did report a version.
            if (this.requiredVersion == 0)
            {
                this.versionDisplay.ConnectStubAndDisconnectNetwork("", "", "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 are treated as no reported version and logged as an error.
            if (this.CurrentVersion == 0 || this.CurrentVersion == 1)
            {
                trace.TraceEvent(TraceEventType.Error, 0, this.displayName + " 120 card firmware current version is missing: " + this.CurrentVersion);
                this.versionDisplay.ConnectStubAndDisconnectNetwork("", "", "Error: No current version", false);
                return;
            }

            string current = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string required = this.requiredVersion.ToString(CultureInfo.InvariantCulture);

            // Exact match only: an older or a newer card version both count as needing an update,
            // e.g. current 7 against required 8 sends "Update required" with the flag true.
            if (this.CurrentVersion == this.requiredVersion)
                this.versionDisplay.ConnectStubAndDisconnectNetwork(current, required, "Up to date", false);
            else
                this.versionDisplay.ConnectStubAndDisconnectNetwork(current, required, "Update required (refer to install notes)", true);
        }

        /// <summary>
        /// Clears both version columns, so a stale version is not shown after the link drops.
        /// </summary>
        internal override void ToggleContext()
        {
            this.versionDisplay.ConnectStubAndDisconnectNetwork("", "", "Error: Connection lost", false);
        }

        private void ReadRequiredVersions()
        {
            this.requiredVersion = 0;
            // Nothing is read when AccessUpdateFiles is false, leaving the version at 0.
            if (PRIRORA.UtilsLib.ProcessUtil.AccessUpdateFiles)
            {
                string file = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, VersionFileName);
                try
                {
                    using (var sr = new StreamReader(file))
                    {
                        // The first line is skipped and the version is the whole second line, so
                        // an empty or one-line file leaves the value at 0.
                        sr.ReadLine();
                        string line = sr.ReadLine();
                        if (line != null)
                            this.requiredVersion = uint.Parse(line);
                    }
                }
                catch (Exception ex)
                {
                    // A missing file, non-numeric text or a value outside the uint range lands
                    // here; requiredVersion keeps the 0 set at the top because the assignment
                    // never ran.
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", file, ex.Message);
                }
            }
        }

        private sealed class VersionDisplay : PRIRORA.AssignerLib.AssignerFunction
        {
            private readonly ActivatorAttribute owner;

            public VersionDisplay(string tag, ActivatorAttribute owner)
                : base(
                      tag + "Dsp120CardVersionData",
                      PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs,
                      0,
                      0,
                      PRIRORA.NetworkTypes.DisplayAs.Version,
                      null,
                      PRIRORA.NetworkTypes.InputValidity.Ignore,
                      PRIRORA.NetworkTypes.OutputValidity.UnitOutput1)
            {
                this.owner = owner;
            }

            public void ConnectStubAndDisconnectNetwork(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                var parameters = new PRIRORA.NetworkTypes.VersionListValueEventArgs(
                    new[]
                    {
                        new PRIRORA.NetworkTypes.VersionData(
                            this.owner.displayName + " 120 Card",
                            currentVersion,
                            requiredVersion,
                            status,
                            updateRequired,
                            0,
                            0,
                            0)
                    });

                this.SendToDisplays(parameters);
            }

            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
            }
        }

        private sealed class FirmwareExport : PRIRORA.AssignerLib.AssignerFunction
        {
            private readonly ActivatorAttribute owner;

            public FirmwareExport(string tag, ActivatorAttribute owner)
                : base(
                      tag + "Dsp120CardFirmwareUpdate",
                      PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs,
                      0,
                      0,
                      PRIRORA.NetworkTypes.DisplayAs.ProgressPopup,
                      null,
                      PRIRORA.NetworkTypes.InputValidity.ClockedOutput,
                      PRIRORA.NetworkTypes.OutputValidity.UnitOutput1)
            {
                this.owner = owner;
            }

            /// <summary>
            /// The content of e is not examined; receiving input is itself the request.
            /// </summary>
            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");

                this.SendProgress(true, "Beginning D120 firmware export", 0);

                // Takes the first removable drive in the order GetDrives lists them; if several
                // are attached the rest are ignored.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);

                if (drive == null)
                {
                    this.SendProgress(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // For drive E:\ and required version 42 this gives E:\<export
                    // root>\Firmware\D120\42; with required version 0 the folder is named 0.
                    string exportDir = Path.Combine(
                        drive.Name,
                        PRIRORA.UtilsLib.SystemFilePaths.ExportRootDirName,
                        ExportDirectory,
                        this.owner.requiredVersion.ToString(CultureInfo.InvariantCulture));

                    if (!Directory.Exists(exportDir))
                        Directory.CreateDirectory(exportDir);

                    var exportFilename = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, FirmwareFileName);
                    string savefile = Path.Combine(exportDir, FirmwareFileName);

                    // File.Copy without the overwrite flag throws when the target exists, so an
                    // earlier export is deleted first.
                    if (File.Exists(savefile))
                        File.Delete(savefile);

                    File.Copy(exportFilename, savefile);

                    this.SendProgress(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing source image or an unwritable drive, sends a
                    // failure message with show false and traces the full exception.
                    this.SendProgress(false, "Firmware export failed", 0);

                    trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            private void SendProgress(bool show, string message, int percent)
            {
                this.SendToDisplays(new PRIRORA.NetworkTypes.ProgressPopupValueEventArgs(show, message, percent));
            }
        }
    }
}
