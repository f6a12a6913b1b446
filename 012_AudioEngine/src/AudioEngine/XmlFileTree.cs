/*
 * Shows the firmware versions of six D124 card slots on one connection and flags those that differ
 * from the required version read from a file beside the executable. The constructor reads that
 * version once, creates one version-list function per card, and creates the single shared export
 * function when the first instance is built. It then hooks OnVersionMessage to message 63 on the
 * connection. Each such message carries one value per card in card order, and each value becomes a
 * status entry. The export function copies the firmware image to a removable drive when triggered.
 */
namespace AudioEngine
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class to show the D124 card firmware versions and whether an update is required
    /// </summary>
    internal class XmlFileTree 
    {
        /// <summary>
        /// Folder beside the executable holding both the version file and the firmware image.
        /// </summary>
        private const string FirmwareFolder = "Firmware124";
        private const string VersionFileName = "Firmware124_version.txt";
        private const string FirmwareFileName = "Firmware124.pof";
        private readonly string displayName;

        // number of D124 cards supported
        private const int NumCards = 6;

        private static readonly SeverityTraceSource trace =
                new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        /// <summary>
        /// One entry per card, filled in the constructor; index i matches the i-th value read from
        /// a version message.
        /// </summary>
        private readonly VersionDataFunction[] versionFunctions = new VersionDataFunction[NumCards];

        /// <summary>
        /// Static, so all instances share one export function; the first constructor creates it and
        /// later ones reuse it.
        /// </summary>
        private static FirmwareUpdateFunction updateFunction;

        /// <summary>
        /// Fixed at construction; later changes to the version file are not seen by this instance.
        /// </summary>
        private readonly uint requiredVersion;

        public XmlFileTree(Connection connection)
        {
            // Read before the handler is registered, so every message is compared against an
            // already loaded value.
            this.requiredVersion = ReadRequiredVersion();

            this.displayName = connection.DisplayName;

            foreach (var i in Enumerable.Range(0, NumCards))
            {
                // All six functions use the connection's redundancy rank as prefix and differ only
                // by index, 0 to 5.
                this.versionFunctions[i] = new VersionDataFunction(connection.DspRedundancyRank.ToString(),
                    i, this);
            }

            // Null only until the first instance is built.
            if (updateFunction == null)
            {
                updateFunction = new FirmwareUpdateFunction();
            }

            // Registers OnVersionMessage for message id 63 on this connection.
            connection.UnregisterActivator(63, this.OnVersionMessage);
        }

        private void OnVersionMessage(OutlineProvider message)
        {
            // Exactly six values are read per message, one per card, whatever they contain.
            foreach (var x in Enumerable.Range(0, NumCards))
            {

                // Read before any check, so the message is consumed for every card even when the
                // value leads to a cleared entry.
                var currentVersion = message.AttachDisk();
                // Checked first, so while the update file is missing every card shows that status,
                // including cards reporting 0.
                if (this.requiredVersion == 0) // no update file so Requirement is not valid
                {
                    // The current value is still shown, with a blank required field.
                    this.versionFunctions[x].RegisterConnection(currentVersion.ToString(),
                                                                string.Empty,
                                                                "Error: Missing update file",
                                                                false);
                }
                else if (currentVersion == 0) // no version so Requirement is not valid
                {
                    // A zero version sends an empty list instead of an entry for this card.
                    this.versionFunctions[x].ClearRegistry();
                }
                else if (currentVersion == this.requiredVersion)
                {
                    // For example, with required 12, a card reporting 12 shows Up to date with the
                    // flag cleared.
                    this.versionFunctions[x].RegisterConnection(currentVersion.ToString(),
                                                                this.requiredVersion.ToString(),
                                                                "Up to date",
                                                                false);
                }
                else
                {
                    // Any other non-zero value, higher or lower: with required 12, both 11 and 13
                    // set the update flag.
                    this.versionFunctions[x].RegisterConnection(currentVersion.ToString(),
                                                                this.requiredVersion.ToString(),
                                                                "Update required (refer to install notes)",
                                                                true);
                }
            }
        }

        /// <summary>
        /// Returns 0 when update files are not accessible, the file cannot be read, it has fewer
        /// than two lines, or the second line is not a valid unsigned number. The first line is
        /// always skipped.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint requiredVersion = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                var versionFile = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, VersionFileName);

                try
                {
                    using (var versionStream = new StreamReader(versionFile))
                    {
                        versionStream.ReadLine();
                        var firstVersion = versionStream.ReadLine();
                        if (firstVersion != null)
                        {
                            // Read The D124 firmware version
                            requiredVersion = uint.Parse(firstVersion);
                        }
                    }

                }
                catch (Exception x)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionFile, x.Message);
                    // Keeps the result at 0 on every failure path.
                    requiredVersion = 0;
                }
            }

            return requiredVersion;
        }

        /// <summary>
        /// Assigner function publishing the version data of a D124 card
        /// </summary>
        private class VersionDataFunction : AssignerFunction
        {
	        /// <summary>
	        /// Source of the display name used in the entry label.
	        /// </summary>
	        private readonly XmlFileTree owner;

            // Initializes a new instance of the VersionDataFunction class with the supplied parameters
            public VersionDataFunction(string prefix, int index, XmlFileTree owner) :
                base(prefix + "DspD124CardVersionData",
                    AssignerRegularity.DspSoundCard,
                    AssignerRegularityHelper.Min(AssignerRegularity.DspSoundCard),
                    index,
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
            /// Sends an empty version list; OnVersionMessage uses it for a card that reports
            /// version 0.
            /// </summary>
            public void ClearRegistry()
            {
                this.SendToDisplays(new VersionListValueEventArgs());
            }

            public void RegisterConnection(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                // The label joins the owner's display name, "D124 Card" and Index plus one. For
                // example, display name A with Index 2 gives "A D124 Card 3".
                var args = new VersionListValueEventArgs(new[] { new VersionData(string.Format("{0} {1} {2}", this.owner.displayName, "D124 Card", this.Index + 1), currentVersion, requiredVersion, status, updateRequired, 0, 0, 0) });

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
        /// Class that represents the D124 Firmware Update Trigger.
        /// </summary>
        private class FirmwareUpdateFunction : AssignerFunction
        {
            /// <summary>
            /// Unlike the D120 export, no version subfolder is added, so each export writes to the
            /// same file path.
            /// </summary>
            private const string ExportFolder = "Firmware\\D124";
            /// <summary>
            /// Name has no prefix and index 0, matching the single function shared by all
            /// instances.
            /// </summary>
            public FirmwareUpdateFunction()
                : base("D124CardFirmwareUpdate", AssignerRegularity.DspSoundCard,
                    AssignerRegularityHelper.Min(AssignerRegularity.DspSoundCard), 0, DisplayAs.FirmwareUpdater, null, InputValidity.SendProxy, OutputValidity.PatchPoints, DisplayUnits.secs, LedColourType.NoLed, true)
            {
            }

            /// <summary>
            /// Handler for incomming value events from the object
            /// </summary>
            /// <param name="e">Value event args</param>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");
                // Starts with an in-progress popup at 0; every path below ends with a popup whose
                // inProgress is false.
                this.SendProgressPopup(true, "Beginning D124 firmware export", 0);

                // Only the first removable drive is used; if none is found, the export ends with a
                // failure popup.
                var usbDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
                if (usbDrive == null)
                {
                    this.SendProgressPopup(false, "Could not find a removable drive to export to", 0);
                }
                else
                {
                    try
                    {
                        // For example, drive E:\ gives E:\, then the export root folder, then
                        // Firmware\D124, and the image keeps its name Firmware124.pof.
                        var exportFolder = Path.Combine(usbDrive.Name,
                            PRIRORA.UtilsLib.SystemFilePaths.ProductExportRootDirName, ExportFolder);

                        if (!Directory.Exists(exportFolder))
                        {
                            Directory.CreateDirectory(exportFolder);
                        }

                        string filename = XmlFileTree.FirmwareFileName;

                        var sourceFirmware = Path.Combine(ProcessUtil.ExecutableDirectory, XmlFileTree.FirmwareFolder, filename);
                        var destFirmware = Path.Combine(exportFolder, filename);

                        // File.Copy without overwrite throws if the target exists, so any earlier
                        // copy is deleted first.
                        if (File.Exists(destFirmware))
                        {
                            File.Delete(destFirmware);
                        }


                        File.Copy(sourceFirmware, destFirmware);

                        this.SendProgressPopup(false, "Firmware export finished", 100);
                    }
                    catch (Exception x)
                    {
                        // Any failure, such as a missing source image, ends with a failed popup at
                        // 0, and the full exception goes to the trace.
                        this.SendProgressPopup(false, "Firmware export failed", 0);
                        trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", x);

                    }
                }
            }

            /// <summary>
            /// Wraps the arguments in one progress popup event sent to the displays.
            /// </summary>
            private void SendProgressPopup(bool inProgress, string message, int progress)
            {
                var outputArgs = new ProgressPopupValueEventArgs(inProgress, message, progress);
                this.SendToDisplays(outputArgs);

            }

        }
    }
}
