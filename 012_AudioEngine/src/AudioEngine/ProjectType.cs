/*
 * Tracks firmware versions of two external 051 cards and starts their updates. Four
 * FirmwareUpdateListFunction rows report versions: rows 0 and 1 hold each card's main version, and
 * rows 2 and 3 hold the second half of a twin card. When HandleFirmwareInfo receives four
 * versions, UpdateCardVersions labels the rows and sets a device type in blacklightStatus, and
 * SetVersionData compares each row with the required version read from a text file at startup.
 * Input on a row starts a background thread that finds the single free USB Blaster port and writes
 * the selected image through IconToken.BatchBuildTemplate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Abstracts;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
    public class ProjectType
    {
        #region CDF
        private const string FirmwareFolder = "Firmware051";
        private const string FirmwareFile = "Firmware051.cdf";
        private const string FirmwareVersionFile = "Firmware051_version.txt";
        private const string TwinFirmwareFolder = "Firmware051Twin";
        private const string TwinFirmwareFile = "Firmware051Twin.cdf";
        private const string TwinFirmwareVersionFile = "Firmware051Twin_version.txt";
        #endregion

        /// <summary>
        /// Read once in the constructor from the second line of its version file. It stays 0 if
        /// that file cannot be read or parsed.
        /// </summary>
        private readonly uint requiredVersion;
        private readonly uint requiredTwinVersion;
        /// <summary>
        /// Indexed by row 0 to 3; RunFirmwareUpdate uses entries 2 and 3 to choose which image to
        /// write.
        /// </summary>
        private readonly List<uint> currentVersions = new List<uint>();
        private readonly List<FirmwareUpdateListFunction> versionFunctions = new List<FirmwareUpdateListFunction>();
        private readonly BlacklightDevicesStatus blacklightStatus = new BlacklightDevicesStatus(2);
        private readonly XmlFileFactory core;


        internal ProjectType(XmlFileFactory core)
        {
            // Set up firmware update list functions.
            this.versionFunctions.Add(new FirmwareUpdateListFunction(0, this));
            this.versionFunctions.Add(new FirmwareUpdateListFunction(1, this));
            this.versionFunctions.Add(new FirmwareUpdateListFunction(2, this));
            this.versionFunctions.Add(new FirmwareUpdateListFunction(3, this));

            // These reads come after versionFunctions is filled and before QuoteStub, whose
            // SetVersionData calls index both lists. Reordering them would cause an out-of-range
            // index.
            this.requiredVersion = ReadRequiredVersion(System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareVersionFile));
            this.requiredTwinVersion = ReadRequiredVersion(System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, TwinFirmwareFolder, TwinFirmwareVersionFile));

            // Four placeholder entries so that SetVersionData can assign by index; QuoteStub then
            // sets them all to 0.
            this.currentVersions.Add(UInt32.MaxValue);
            this.currentVersions.Add(UInt32.MaxValue);
            this.currentVersions.Add(UInt32.MaxValue);
            this.currentVersions.Add(UInt32.MaxValue);



            // Runs before core is assigned, which works because the calls it makes touch only
            // versionFunctions, currentVersions and blacklightStatus.
            this.QuoteStub();

            // Firmware Update
            this.core = core;
            this.core.ClearPlugin(65, new XmlFileFactory.SymbolQueue(HandleFirmwareInfo));
        }

        /// <summary>
        /// Returns BlacklightDevicesStatus
        /// </summary>
        public BlacklightDevicesStatus ClearPlugin
        {
            get
            {
                return this.blacklightStatus;
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BLToMadiManager", SourceLevels.Verbose, true, false);

        /// <summary>
        /// Sets all four rows to version 0 with latest 0. SendVersionData sends an empty list for a
        /// current version of 0, so every row shows nothing, and all device types are reset.
        /// </summary>
        internal void QuoteStub()
        {
            this.SetVersionData("", 0, 0, 0);
            this.SetVersionData("", 1, 0, 0);
            this.SetVersionData("", 2, 0, 0);
            this.SetVersionData("", 3, 0, 0);
            this.ClearPlugin.ResetDeviceTypes();
        }

        /// <summary>
        /// A first version of 0 means no card, so both rows clear. A non-zero first with a second
        /// of 0 means a single card checked against requiredVersion. For example, cardIndex 1 with
        /// versions 5 and 7 is a twin card: rows 1 and 3 become "Card 2a" and "Card 2b", and both
        /// are checked against requiredTwinVersion.
        /// </summary>
        private void UpdateCardVersions(int cardIndex, uint firstVersion, uint secondVersion)
        {
            if (firstVersion == 0)
            {
                this.SetVersionData("", cardIndex, 0, 0);
                this.SetVersionData("", cardIndex + 2, 0, 0);
                this.ClearPlugin.SetDeviceType(cardIndex, BlacklightDeviceType.NoBlacklight);
            }
            else if (secondVersion == 0)
            {
                this.SetVersionData("BLII/MADI Concentrator 051 Card " + (cardIndex + 1), cardIndex, firstVersion, this.requiredVersion);
                this.SetVersionData("", cardIndex + 2, 0, 0);
                this.ClearPlugin.SetDeviceType(cardIndex, BlacklightDeviceType.Blacklight051);
            }
            else
            {
                this.SetVersionData("BLII/MADI Concentrator 051 Card " + (cardIndex + 1) + "a", cardIndex, firstVersion, this.requiredTwinVersion);
                this.SetVersionData("BLII/MADI Concentrator 051 Card " + (cardIndex + 1) + "b", cardIndex + 2, secondVersion, this.requiredTwinVersion);
                this.ClearPlugin.SetDeviceType(cardIndex, BlacklightDeviceType.Blacklight051Twin);
            }
        }

        /// <summary>
        /// Returns firmware info based on response from motherboard.
        /// </summary>
        private void HandleFirmwareInfo(IconFactory stream)
        {
            // Four values in the order card 1, card 2, card 1 twin, card 2 twin. Each main version
            // is then paired with its own twin value for UpdateCardVersions.
            UInt32 card1Version = stream.ResolveServer();
            UInt32 card2Version = stream.ResolveServer();
            UInt32 card1TwinVersion = stream.ResolveServer();
            UInt32 card2TwinVersion = stream.ResolveServer();

            this.UpdateCardVersions(0, card1Version, card1TwinVersion);
            this.UpdateCardVersions(1, card2Version, card2TwinVersion);
        }

        /// <summary>
        /// The status depends only on latestVersion. A latest of 0 gives "Missing update file",
        /// equal versions give "Up to date", and any other pair, including a current version of 0,
        /// sets the update flag.
        /// </summary>
        private void SetVersionData(string name, int index, uint currentVersion, uint latestVersion)
        {
            this.currentVersions[index] = currentVersion;

            if (latestVersion == 0)
            {
                this.versionFunctions[index].SendVersionData(name, this.currentVersions[index], latestVersion, "Error: Missing update file", false);
            }
            else if (this.currentVersions[index] == latestVersion)
            {
                this.versionFunctions[index].SendVersionData(name, this.currentVersions[index], latestVersion, "Up to date", false);
            }
            else
            {
                this.versionFunctions[index].SendVersionData(name, this.currentVersions[index], latestVersion, "Press and hold button to start update (device power cycle required)", true);
            }
        }

        /// <summary>
        /// Reads the required firmware version from a version file.
        /// </summary>
        private static uint ReadRequiredVersion(string fileName)
        {
            // The first line of the file is skipped and the second is parsed as an unsigned
            // integer. A missing file, a missing line or non-numeric text is traced and returns 0.
            uint version;

            try
            {
                using (StreamReader file = new StreamReader(fileName))
                {
                    file.ReadLine();
                    version = uint.Parse(file.ReadLine());
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
                version = 0;
            }

            return version;
        }

        /// <summary>
        /// Starts a thread to manage external 051 card firmware update.
        /// </summary>
        private void StartFirmwareUpdate(int cardIndex)
        {
            // A background thread, so an update still running does not keep the process alive. The
            // core and card index reach RunFirmwareUpdate packed in one Tuple object.
            Thread thread = new Thread(this.RunFirmwareUpdate)
            {
                IsBackground = true,
                Name = "External 051 Card Firmware Update"
            };

            thread.Start(new Tuple<XmlFileFactory, int>(this.core, cardIndex));

            CommandTableAspectToken.ExitXmlFile(thread);
        }

        private void RunFirmwareUpdate(object state)
        {
            // The object must be the Tuple built by StartFirmwareUpdate; any other object makes
            // the cast yield null.
            Tuple<XmlFileFactory, int> tuple = state as Tuple<XmlFileFactory, int>;
            XmlFileFactory updateCore = tuple.Item1;
            int cardIndex = tuple.Item2;

            try
            {
                VectorEditorAspectToken.UncheckAction(new MsgEventArgs("Starting firmware update of external 051 card " + (cardIndex + 1) + ".", 15));

                string usbPort = FindFreeBlasterPort(updateCore);

                string imageFile;
                // If the card's twin row (2 for card 0, 3 for card 1) holds version 0, the
                // Firmware051 image and requiredVersion are used. Otherwise the twin image and
                // requiredTwinVersion are used. So card 1 with currentVersions[3] at 0 gets
                // Firmware051.cdf.
                UInt32 targetVersion;
                // Do we need FPGA or Kernel firmware update?
                if ((cardIndex == 0 && this.currentVersions[2] == 0) || (cardIndex == 1 && this.currentVersions[3] == 0))
                {
                    // FPGA update required (51-2's from the factory have no FPGA code installed.).
                    imageFile = System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFile);
                    targetVersion = this.requiredVersion;
                }
                else
                {
                    // Kernel update required.
                    imageFile = System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, TwinFirmwareFolder, TwinFirmwareFile);
                    targetVersion = this.requiredTwinVersion;
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Writing new external 051 card firmware to card=" + cardIndex + ": current version=" + this.currentVersions[cardIndex] + ", required version=" + targetVersion);
                // A false result is reported as a failed update. Exceptions, including the IconSet
                // thrown when no single free port is found, are caught below, so none leaves the
                // thread.
                if (IconToken.BatchBuildTemplate(usbPort, imageFile))
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Update of external 051 card firmware finished.");
                    VectorEditorAspectToken.UncheckAction(new MsgEventArgs("Firmware update of external 051 card " + (cardIndex + 1) + " finished.", 15));
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed.");
                    VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs("Firmware update of external 051 card " + (cardIndex + 1) + " failed.", 15));
                }
            }
            catch (IconSet ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", ex.Message);
                VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs("Firmware update of external 051 card " + (cardIndex + 1) + " failed. Could not determine correct USB cable.", 15));
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Update of external 051 card firmware failed with: {0}", ex.Message);
                VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs("Firmware update of external 051 card " + (cardIndex + 1) + " failed.", 15));
            }
        }

        /// <summary>
        /// Returns port address of USB Blaster USB port that is not connected to any devices.
        /// </summary>
        private static string FindFreeBlasterPort(XmlFileFactory updateCore)
        {
            Dictionary<string, List<string>> connectedDevices;
            // PublishClient fills a map from each Blaster port name to its list of attached
            // devices. A false result stops the update with an IconSet exception.
            if (!IconToken.PublishClient(out connectedDevices))
            {
                // Failed to get Blaster info - cannot continue.
                throw new IconSet("Could not read USB Blaster info.");
            }

            Thread.Sleep(5000);

            // Find the single Blaster that does not have attached devices.
            List<KeyValuePair<string, List<string>>> freeBlasters = connectedDevices.Where(blaster => blaster.Value.Count == 0).ToList();
            // The port is chosen only when exactly one Blaster lists no devices. Zero or several
            // such Blasters throw IconSet, which RunFirmwareUpdate reports as a USB cable problem.
            if (freeBlasters.Count != 1)
            {
                // Either 0 or > 1 free Blasters - cannot continue
                throw new IconSet(string.Format("Found {0} cables with no devices. Expecting 1.", freeBlasters.Count));
            }

            // Return connector name of free Blaster.
            return freeBlasters[0].Key;
        }

        /// <summary>
        /// One read-only list row per version index. It sends version data to displays and turns
        /// any input on the row into a firmware update request for its card.
        /// </summary>
        private sealed class FirmwareUpdateListFunction : AssignerFunction
        {
            private readonly int index;
            private readonly ProjectType owner;

            internal FirmwareUpdateListFunction(int index, ProjectType owner) : base("BLToMadiFirmwareUpdateList", AssignerRegularity.ReadOnly, 0, index, DisplayAs.AsciiRO, null, InputValidity.IntMin, OutputValidity.StringMax, DisplayUnits.None, LedColourType.ProcessingLed, true)
            {
                this.index = index;
                this.owner = owner;
            }

            /// <summary>
            /// A required version of 0 shows as empty text. A current version of 0 sends an empty
            /// list, which hides the row whatever the status.
            /// </summary>
            internal void SendVersionData(string name, uint currentVersion, uint requiredVersion, string status, bool canUpdate)
            {
                // When the required version is not available (requiredVersion == 0), display nothing for it.
                string requiredVersionText = requiredVersion.ToString(CultureInfo.InvariantCulture);
                if (requiredVersion == 0)
                {
                    requiredVersionText = string.Empty;
                }

                VersionListValueEventArgs listEventArgs;
                string currentVersionText = currentVersion.ToString(CultureInfo.InvariantCulture);
                if (currentVersion > 0)
                {
                    listEventArgs = new VersionListValueEventArgs(new[] { new VersionData(name, currentVersionText, requiredVersionText, status, canUpdate, 0, 0, 0) });
                }
                else
                {
                    listEventArgs = new VersionListValueEventArgs(new VersionData[0]);
                }

                this.SendToDisplays(listEventArgs);
            }

            protected override void Input(ValueEventArgs e)
            {
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
                // Any input value starts an update; rows 2 and 3 are the twin halves of cards 1
                // and 2, so the row index is mapped to its card index 0 or 1.
                this.owner.StartFirmwareUpdate(this.index % 2);
            }
        }
    }
}
