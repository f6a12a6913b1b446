using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AudioEngine
{
    /// <summary>
    /// Tracks the running firmware of the D124 cards on one connection and publishes it beside the
    /// version in the update file; one FirmwareExport is shared by every instance.
    /// </summary>
    internal class AssemblyInfo
    {
        private const string FirmwareDirectory = "Firmware124";
        private const string VersionFileName = "Firmware124_version.txt";
        private const string FirmwareFileName = "Firmware124.pof";

        /// <summary>
        /// Fixed card count; OnModuleVersions reads exactly this many values from each scope, in
        /// card order.
        /// </summary>
        private const int CardCount = 6;
 
        private readonly VersionDisplay[] versionDisplays = new VersionDisplay[CardCount];

        private readonly uint requiredVersion;

        private readonly string displayName;

        public AssemblyInfo(PRIRORA.AudioEngineLib.Connection connection)
        {
            // Read once per instance; 0 means no readable update file and makes every card report
            // a missing file.
            this.requiredVersion = ReadRequiredVersion();
            this.displayName = connection.DisplayName;

            foreach(var i in Enumerable.Range(0, CardCount))
            {
                // The card index goes to the display as its index, and it also gives the card
                // number in the label (index 0 shows as card 1).
                this.versionDisplays[i] = new VersionDisplay(
                    connection.DspRedundancyRank.ToString(),
                    i,
                    this);
            }

            // The export function is static, so only the first instance creates it and later
            // connections reuse that one.
            if(firmwareExport == null)
                firmwareExport = new FirmwareExport();

            // Registers for DSP hardware version data; the handler runs on later callbacks, not
            // here.
            connection.InsertVector(
                PRIRORA.AudioEngineLib.HardwareType.HardwareTypeDSP,
                this.OnModuleVersions);
        }

        /// <summary>
        /// Takes CardCount values from the scope in sequence, so card i gets the i-th value; the
        /// order of reads must match card order.
        /// </summary>
        private void OnModuleVersions(TemplateScope scope)
        {
            foreach(var i in Enumerable.Range(0, CardCount))
            {
                var version = scope.NavigateClient();
                // A missing update file takes priority over the card's own version, even when the
                // card reports 0.
                if(this.requiredVersion == 0)
                    this.versionDisplays[i].ConnectStubAndDisconnectNetwork(
                        version.ToString(),
                        "",
                        "Error: Missing update file",
                        false);
                else if(version == 0)
                    this.versionDisplays[i].LoadPathAndDisconnectNetwork();
                else
                {
                    // Any difference, older or newer, counts as needing an update.
                    var updateNeeded = version != this.requiredVersion;

                    var updateString = updateNeeded ? "Update required (refer to install notes)" : "Up to date";

                    this.versionDisplays[i].ConnectStubAndDisconnectNetwork(
                        version.ToString(),
                        this.requiredVersion.ToString(),
                        updateString,
                        updateNeeded);
                }
            }
        }

        /// <summary>
        /// One display row per card, keyed by the redundancy rank tag and the card index.
        /// </summary>
        private class VersionDisplay : PRIRORA.AssignerLib.AssignerFunction
        {
            private readonly AssemblyInfo owner;

            public VersionDisplay(
                string tag,
                int index,
                AssemblyInfo owner)
                : base(
                      tag + "DspD124CardVersionData",
                      PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs,
                      PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs),
                      index,
                      PRIRORA.NetworkTypes.DisplayAs.Version,
                      null,
                      PRIRORA.NetworkTypes.InputValidity.Ignore,
                      PRIRORA.NetworkTypes.OutputValidity.UnitOutput1)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Sends an empty list, which clears this card's row.
            /// </summary>
            public void LoadPathAndDisconnectNetwork()
            {
                this.SendToDisplays(new PRIRORA.NetworkTypes.VersionListValueEventArgs());
            }

            /// <summary>
            /// Label example: displayName "Engine", index 2 gives "Engine D124 Card 3".
            /// </summary>
            public void ConnectStubAndDisconnectNetwork(
                string currentVersion, 
                string requiredVersion,
                string status,
                bool updateRequired)
            {
                PRIRORA.NetworkTypes.VersionListValueEventArgs parameters =
                new PRIRORA.NetworkTypes.VersionListValueEventArgs(
                    new[]
                    {
                        new PRIRORA.NetworkTypes.VersionData(
                            string.Format("{0} {1} {2}", this.owner.displayName, "D124 Card", this.Index + 1),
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

            /// <summary>
            /// This display takes no input; incoming values are ignored.
            /// </summary>
            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Runs when the user triggers an export and copies the firmware file to the first
        /// removable drive, reporting progress in a popup.
        /// </summary>
        private class FirmwareExport : PRIRORA.AssignerLib.AssignerFunction
        {
            private const string ExportDirectory = "Firmware\\D124";

            public FirmwareExport()
                : base(
                      "D124CardFirmwareUpdate",
                      PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs,
                      PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.ExternalPortOogs),
                      0,
                      PRIRORA.NetworkTypes.DisplayAs.ProgressPopup,
                      null,
                      PRIRORA.NetworkTypes.InputValidity.ClockedOutput,
                      PRIRORA.NetworkTypes.OutputValidity.UnitOutput1)
            {
            }

            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

                this.SendProgress(true, "Beginning D124 firmware export", 0);

                // Takes the first removable drive that GetDrives lists; if several are present,
                // the others are never used.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);

                if (drive == null)
                {
                    this.SendProgress(false, "Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // Unlike D120, this path holds no version folder, so every export writes to
                    // the same place.
                    string exportDir = Path.Combine(drive.Name, PRIRORA.UtilsLib.SystemFilePaths.ExportRootDirName, ExportDirectory);

                    if (!Directory.Exists(exportDir))
                        Directory.CreateDirectory(exportDir);

                    var exportFilename = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, FirmwareFileName);
                    string savefile = Path.Combine(exportDir, FirmwareFileName);

                    // Deleting first lets the copy replace an existing file, because File.Copy
                    // without overwrite throws if the target exists.
                    if (File.Exists(savefile))
                        File.Delete(savefile);

                    File.Copy(exportFilename, savefile);

                    this.SendProgress(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing source file, hides the popup and logs the
                    // full exception.
                    this.SendProgress(false, "Firmware export failed", 0);

                    trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            private void SendProgress(bool show, string message, int percent)
            {
                PRIRORA.NetworkTypes.ProgressPopupValueEventArgs argz = new PRIRORA.NetworkTypes.ProgressPopupValueEventArgs(show, message, percent);
                this.SendToDisplays(argz);
            }
        }

        private readonly static PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        private static FirmwareExport firmwareExport;

        /// <summary>
        /// Returns 0 if update files are not accessible, or if the file is missing, has fewer than
        /// two lines, or its second line is not a valid uint.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint version = 0;
            if(PRIRORA.UtilsLib.ProcessUtil.AccessUpdateFiles)
            {
                string file = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectory, VersionFileName);
                try
                {
                    using(var sr = new StreamReader(file))
                    {
                        // The version is on the second line; the first is skipped whatever it
                        // holds.
                        sr.ReadLine();  // ignore "Firmware version:" header
                        string line = sr.ReadLine();
                        if(line != null)
                            version = uint.Parse(line);
                    }
                }
                catch(Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
                                             file, ex.Message);
                    version = 0;
                }
            }

            return version;
        }
    }
}
