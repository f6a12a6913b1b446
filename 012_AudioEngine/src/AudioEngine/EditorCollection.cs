/*
 * Tracks the D120 sound card firmware. It reads the required version from a version file beside
 * the executable, compares it with the variant and version reported through AddXmlFile, and
 * publishes the outcome through a nested version-list function. A second nested function copies
 * the firmware image to the first removable drive when triggered. The required version is read in
 * the constructor, and both AddXmlFile and the export read it later. IncreaseConnection overwrites
 * the shown status with a connection-lost entry.
 */
namespace AudioEngine
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    internal sealed class EditorCollection : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Relative folder under the export root on the removable drive; the required version is
        /// appended as a further subfolder at export time.
        /// </summary>
        private const string ExportFolder = "Firmware\\D120";
        /// <summary>
        /// Folder beside the executable that holds both the firmware image and its version file.
        /// </summary>
        private const string FirmwareFolder = "Firmware120";
        private const string FirmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
        private const string VersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";
        private readonly string displayName;
        /// <summary>
        /// Stays 0 when update files are not accessible, the file is missing, or its second line
        /// does not parse; AddXmlFile then reports a missing update file.
        /// </summary>
        private uint requiredVersion;
		private readonly VersionDataFunction versionFunction;
		private readonly FirmwareUpdateFunction updateFunction;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);


        // The required D120 firmware version read from the version file
        private uint RequiredVersion
        {
            get { return this.requiredVersion; }
            set { this.requiredVersion = value; }
        }

        /// <summary>
        /// Gets a name to use in diagnostic prints
        /// </summary>
        private string DspDisplayName
        {
            get { return this.displayName; }
        }

        public EditorCollection(string prefix, string displayName)
        {
            this.displayName = displayName;
            // Both base-class values start at 0 until the first AddXmlFile report replaces them.
            this.CurrentVersion = 0;
            this.HardwareVariant = 0;

            // read in the required firmware version for this application
            this.ReadRequiredVersion();

            this.versionFunction = new VersionDataFunction(prefix, this);
            // Initial status shown until a hardware report or a connection-lost call sends a new
            // entry.
            this.versionFunction.RegisterConnection(string.Empty, string.Empty, "Error: Not connected", false);
            this.updateFunction = new FirmwareUpdateFunction(prefix, this);
        }

        /// <summary>
        /// Called by Update to pass back the current DSP 120 card hardware versions
        /// </summary>
        /// <param name="variant">current hardware variant</param>
        /// <param name="version">current firmware version</param>
        internal override void AddXmlFile(DspSoundCardHardwareVariant variant, uint version)
        {
            // The reported values are stored before any check, so they are kept even when the
            // variant is rejected.
            this.HardwareVariant = variant;
            this.CurrentVersion = version;

            // check hardware variant
            if (this.HardwareVariant != DspSoundCardHardwareVariant.Madi120)
            {
                // unsupported hardware version
                trace.TraceEvent(TraceEventType.Error, 0,
                    this.DspDisplayName + " unsupported sound card hardware variant: " + this.HardwareVariant.ToDescription());
                // Only the Madi120 variant is accepted; any other variant logs an error and shows
                // a no-current-version entry with blank versions.
                this.versionFunction.RegisterConnection(string.Empty, string.Empty, "Error: No current version", false);
            }
            else if (this.RequiredVersion == 0) // no update file so Requirement is not valid
            {
                // Checked before the current version, so a missing update file is reported even
                // when the card reports no version.
                this.versionFunction.RegisterConnection(string.Empty, string.Empty, "Error: Missing update file", false);
            }
            else if ((this.CurrentVersion == 0) || (this.CurrentVersion == 1)) // no version so trigger is not valid
            {
                // Versions 0 and 1 are both treated as absent. For example, a report of 1 with
                // required 37 logs an error instead of asking for an update.
                trace.TraceEvent(TraceEventType.Error, 0,
                    this.DspDisplayName + " 120 card firmware current version is missing: " + this.CurrentVersion);
                this.versionFunction.RegisterConnection(string.Empty, string.Empty, "Error: No current version", false);
            }
            else
            {
                var currentVersion = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
                var requiredVersion = this.RequiredVersion.ToString(CultureInfo.InvariantCulture);

                // Only exact equality counts as up to date. With required 37, a current of 36 or
                // 38 both show Update required with the update flag set.
                if (this.CurrentVersion == this.RequiredVersion)
                {
                    this.versionFunction.RegisterConnection(currentVersion, requiredVersion, "Up to date", false);
                }
                else
                {
                    this.versionFunction.RegisterConnection(currentVersion, requiredVersion,
                        "Update required (refer to install notes)", true);
                }
            }
        }

        /// <summary>
        /// Replaces the version entry with a connection-lost status and blank versions; the stored
        /// CurrentVersion and HardwareVariant are left unchanged.
        /// </summary>
        internal override void IncreaseConnection()
        {
            this.versionFunction.RegisterConnection(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        private void ReadRequiredVersion()
        {
            // Reset first, so an early exit or an exception leaves 0.
            this.RequiredVersion = 0;

            // When update files are not accessible, no file is opened and the required version
            // stays 0.
            if (ProcessUtil.AccessUpdateFiles)
            {
                var versionFile = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFileName);

                try
                {
                    using (var versionStream = new StreamReader(versionFile))
                    {
                        // The first line of the file is skipped and only the second line is parsed
                        // as the version; a file with fewer than two lines leaves 0.
                        versionStream.ReadLine();
                        var firstVersion = versionStream.ReadLine();
                        if (firstVersion != null)
                        {
                            // Read The D120 firmware version
                            this.RequiredVersion = uint.Parse(firstVersion);
                        }
                    }

                }
                catch (Exception x)
                {
                    // A missing file, read errors and a second line that uint.Parse rejects all
                    // land here. Parse throws before assigning, so RequiredVersion stays 0.
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionFile, x.Message);
                }
            }
        }

        /// <summary>
        /// Assigner function publishing the version data of the D120 card
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
	        /// <summary>
	        /// Gives access to the outer display name that labels the entry.
	        /// </summary>
	        private readonly EditorCollection owner;

            // Initializes a new instance of the VersionDataFunction class with the supplied parameters
            public VersionDataFunction(string prefix, EditorCollection owner)
                : base(
                prefix + "Dsp120CardVersionData",
                AssignerRegularity.DspSoundCard,
                0,
                0,
                DisplayAs.VersionList,
                null,
                InputValidity.AVB,
                OutputValidity.PatchPoints,
                DisplayUnits.secs,
                LedColourType.NoLed,
                true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Each call sends a one-entry list labelled with the owner's display name plus " 120
            /// Card". The version strings are passed through as given, so blanks stay blank.
            /// </summary>
            public void RegisterConnection(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                var args = new VersionListValueEventArgs(new[]
                {
                    new VersionData(this.owner.DspDisplayName + " 120 Card", currentVersion, requiredVersion, status, updateRequired, 0, 0, 0)
                });

                this.SendToDisplays(args);
            }
            

            /// <summary>
            /// Incoming value events are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Class that represents the D120 Firmware Update Trigger.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
	        private readonly EditorCollection owner;

            public FirmwareUpdateFunction(string prefix, EditorCollection owner)
                : base(
                prefix + "Dsp120CardFirmwareUpdate",
                AssignerRegularity.DspSoundCard,
                0,
                0,
                DisplayAs.FirmwareUpdater,
                null,
                InputValidity.SendProxy,
                OutputValidity.PatchPoints,
                DisplayUnits.secs,
                LedColourType.NoLed,
                true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Handler for incomming value events from the object
            /// </summary>
            /// <param name="e">Value event args</param>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");
                // An in-progress popup at 0 is sent first; every path below ends with a popup
                // whose inProgress is false.
                this.SendProgressPopup(true, "Beginning D120 firmware export", 0);

                // Only the first removable drive returned by DriveInfo.GetDrives is used; with
                // none present, the export stops after a failure popup.
                var usbDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
                if (usbDrive == null)
                {
                    this.SendProgressPopup(false, "Could not find a removable drive to export to", 0);
                }
                else
                {
                    try
                    {
                        // The owner's RequiredVersion is read at trigger time. For example, drive
                        // E:\ and required 37 give E:\, then the export root folder, then
                        // Firmware\D120\37; a required version of 0 gives a folder named 0.
                        var exportFolder = Path.Combine(usbDrive.Name,
                            SystemFilePaths.ProductExportRootDirName, EditorCollection.ExportFolder, this.owner.RequiredVersion.ToString(CultureInfo.InvariantCulture));

                        if (!Directory.Exists(exportFolder))
                        {
                            // CreateDirectory also creates any missing parent folders along the
                            // path.
                            Directory.CreateDirectory(exportFolder);
                        }

                        var sourceFirmware = Path.Combine(ProcessUtil.ExecutableDirectory, EditorCollection.FirmwareFolder, EditorCollection.FirmwareFileName);
                        var destFirmware = Path.Combine(exportFolder, EditorCollection.FirmwareFileName);

                        // File.Copy without the overwrite flag throws when the target exists, so
                        // an earlier copy is deleted first.
                        if (File.Exists(destFirmware))
                        {
                            File.Delete(destFirmware);
                        }


                        File.Copy(sourceFirmware, destFirmware);

                        this.SendProgressPopup(false, "Firmware export finished", 100);
                    }
                    catch (Exception x)
                    {
                        // Any failure, such as a missing source image or an unwritable drive, ends
                        // with a failed popup at 0, and the full exception is traced.
                        this.SendProgressPopup(false, "Firmware export failed", 0);
                        trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", x);

                    }
                }
            }

            /// <summary>
            /// Wraps the arguments in one progress popup event for the displays.
            /// </summary>
            private void SendProgressPopup(bool inProgress, string message, int progress)
            {
                var outputArgs = new ProgressPopupValueEventArgs(inProgress, message, progress);
                this.SendToDisplays(outputArgs);
            }
        }
    }
}
