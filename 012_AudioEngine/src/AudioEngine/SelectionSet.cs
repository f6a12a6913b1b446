/*
 * Tracks one DSP sound card's firmware version, shows it on the displays, and runs a user-started
 * reprogramming of the card over a USB Blaster cable. IncreaseDeployment takes the card's variant
 * and version, reads the required version from a file beside the executable, and posts a status
 * through VersionDataAssigner. RegisterAssistant clears that state on disconnect. A press on
 * FirmwareUpdateAssigner's button copies the state into an UpdateInfo for a background thread.
 * That thread checks the copy, finds a cable holding the variant's devices, programs the variant's
 * file and reports progress. A shared counter allows one update at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;


namespace AudioEngine
{
    /// <summary>
    /// Allows user to update the hardware firmware.
    /// </summary>
    internal sealed class SelectionSet : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Shared by the outer and nested classes, including the static FindServer, so all of them
        /// log to one source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);
        /// <summary>
        /// Zero stands for "not known". It is set before any file read, after a disconnect, and
        /// whenever ReadRequiredVersion fails.
        /// </summary>
        private uint requiredVersion;
        /// <summary>
        /// Sends the version row to the displays; it must exist before the first status call in the
        /// constructor.
        /// </summary>
        private readonly VersionDataAssigner versionAssigner;
        private readonly FirmwareUpdateAssigner updateAssigner;
        /// <summary>
        /// Prefixes every label, log line and thread name for this card.
        /// </summary>
        private readonly string dspDisplayName;
        /// <summary>
        /// Subfolder of the executable directory that holds both the version text files and the
        /// programmer files named in the tables below.
        /// </summary>
        private const string FirmwareFolder = "MadiMaxFirmware";

        /// <summary>
        /// The file to program.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A, "MADIMax.cdf" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.L, "MADIMax_5CGXFC9E7F31C8N.cdf" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.M, "MADIMax_5CGXFC9E7F31C8N.cdf" },
        };

        /// <summary>
        /// The version file required to read the latest version.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> versionFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A, "MADIMax_version.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.L, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.M, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
        };

        /// <summary>
        /// The required FPGA device identifiers.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>> requiredDevices = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
        {
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A,
                new List<string[]> {
                    new[] {
                        "EP4CGX75", // FPGA (MADI)
                        "5M1270Z/EPM1270", // CPLD
                    },
                    new[] {
                        "EP4CGX50", // FPGA (MADI)
                        "5M1270Z/EPM1270", // CPLD
                    },
                }
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.L,
                new List<string[]> {
                    new[] {
                        "5CGTFD9(A5|C5|D5|E5)/..",  // FPGA AV 1mA (MADI)
                        "5M1270Z/EPM1270", // CPLD
                    },
                }
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.M,
                new List<string[]> {
                    new[] {
                        "5CGTFD9(A5|C5|D5|E5)/..",  // FPGA AV 1mA (MADI)
                        "5M1270Z/EPM1270", // CPLD
                    },
                }
            },
            
        };
        /// <summary>
        /// Create a selectionSet
        /// </summary>
        public SelectionSet(string assignerPrefix, string displayName)
        {
            // Set first because the SendVersionData call below reads DspDisplayName and
            // HardwareVariant to build the card's label.
            dspDisplayName = displayName;

            // default to not connected
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown;
            // Zero is the value UpdateFirmware rejects as an invalid version.
            CurrentVersion = 0;
            RequiredVersion = 0;

            // create antilogger
            versionAssigner = new VersionDataAssigner(assignerPrefix, this);
            // The displays show a not-connected row until IncreaseDeployment reports a card.
            versionAssigner.SendVersionData(string.Empty, string.Empty, "Error: Not connected", false);

            // create assigner
            updateAssigner = new FirmwareUpdateAssigner(assignerPrefix, this);
        }

        /// <summary>
        /// Private, but the nested assigners can still read it; FirmwareUpdateAssigner copies it
        /// into each UpdateInfo.
        /// </summary>
        private uint RequiredVersion
        {
            get { return requiredVersion; }
            set { requiredVersion = value; }
        }

        /// <summary>
        /// Read by both nested assigners for labels, log lines and thread names.
        /// </summary>
        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        /// <summary>
        /// Signal the update of sound card firmware information.
        /// </summary>
        internal override void IncreaseDeployment(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant, uint version)
        {
            // Each call overwrites all three values, so a report for another variant fully
            // replaces the earlier one.
            HardwareVariant = hardwareVariant;
            CurrentVersion = version;
            // Cleared before the checks so that a value from an earlier variant cannot survive
            // when this variant is unsupported or its file is unreadable.
            RequiredVersion = 0;

            // Unsupported variants never reach the file read, so RequiredVersion stays zero and a
            // later update request is refused.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                // log and display error message
                traceSource.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                versionAssigner.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
            }
            else
            {
                // load info up-front as we need it in the Auto Update Required calculation
                RequiredVersion = ReadRequiredVersion(); // don't check value as zero means not available
                // Zero covers every failure in ReadRequiredVersion: file access turned off, no
                // file for the variant, a missing file or second line, or a line that does not
                // parse.
                if (RequiredVersion == 0)
                {
                    versionAssigner.SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                }
                else
                {
                    // Check our input
                    if (CurrentVersion < 2)
                    {
                        // log and display error message
                        traceSource.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " 020 card firmware current version is missing: " + CurrentVersion);
                        // Current versions 0 and 1 both count as missing. The displays get no
                        // version strings, and updateEnabled is false.
                        versionAssigner.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                    }
                    else
                    {
                        // Version-strings for user
                        string currentVersion = CurrentVersion.ToString(CultureInfo.InvariantCulture);
                        // Invariant culture keeps the digits free of culture-specific formatting
                        // on the display.
                        string requiredVersion = RequiredVersion.ToString(CultureInfo.InvariantCulture);

                        // check if it is likely the card needs update
                        if (CurrentVersion == RequiredVersion)
                        {
                            // Only exact equality counts as up to date. A card newer than the
                            // file, such as current 4 against required 3, is still offered the
                            // update.
                            versionAssigner.SendVersionData(currentVersion, requiredVersion, "Up to date", false);
                        }
                        else
                        {
                            // For example, current 2 with required 3 sends "2" and "3" with
                            // updateEnabled set; this is the only call in the class that passes
                            // true.
                            versionAssigner.SendVersionData(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signal that the DSP is disconnected.
        /// </summary>
        internal override void RegisterAssistant()
        {
            // Zeroing both versions means an update requested after a disconnect is refused by
            // UpdateFirmware's checks until the next IncreaseDeployment.
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown;
            CurrentVersion = 0;
            RequiredVersion = 0;
            versionAssigner.SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Read the required versions from file.
        /// File format is
        /// 201301251315
        /// 3
        /// </summary>
        /// <remarks>
        /// Currently only the second line is considered important.
        /// </remarks>
        private uint ReadRequiredVersion()
        {
            // Stays zero on every failure path, which callers read as "not available".
            uint numRet = 0;

            // only if allowed in options
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                // get filename for correct hardware version
                string filename;
                // The lookup uses the stored HardwareVariant, so IncreaseDeployment must set it
                // before calling here.
                if (!versionFiles.TryGetValue(HardwareVariant, out filename))
                {
                    // log and display error message
                    traceSource.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                }
                else
                {
                    // determine file path
                    string path = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, filename);
                    // Any read or parse error is logged with the path and swallowed, which leaves
                    // the result at zero.
                    try
                    {
                        using (StreamReader sr = new StreamReader(path))
                        {
                            // The first line is read and discarded; only the second line supplies
                            // the version.
                            sr.ReadLine();
                            string line = sr.ReadLine();
                            // A file with fewer than two lines gives null here and so yields zero.
                            if (line != null)
                            {
                                // Parsed with the current culture. A negative, non-numeric or
                                // too-large value throws and lands in the catch below. For
                                // example, a second line of "3" returns 3.
                                numRet = uint.Parse(line);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "ReadRequiredVersions: file '{0}' failed with '{1}'", path, ex.Message);
                    }
                }
            }

            return numRet;
        }

        /// <summary>
        /// Class representing the firmware version attribute that is sent to the UI.
        /// </summary>
        private sealed class VersionDataAssigner : AssignerFunction
        {
            #region Fields

            /// <summary>
            /// Back reference used to read the owner's display name and hardware variant each time
            /// a version row is built.
            /// </summary>
            private readonly SelectionSet updater;

            #endregion


            /// <summary>
            /// Create firmware version antilogger
            /// </summary>
            /// <param name="name"> The name of the assigner. </param>
            /// <param name="updater"> Sound card firmware updater. </param>
            public VersionDataAssigner(string name, SelectionSet updater)
                : base(name + "Dsp020CardVersionData", AssignerRegularity.Normal, 0, 0, DisplayAs.Text, null, InputValidity.Never, OutputValidity.EveryTransmit, DisplayUnits.None, LedColourType.Default, true)
            {
                this.updater = updater;
            }

            #region Properties

            /// <summary>
            /// Firmware updating object.
            /// </summary>
            private SelectionSet FirmwareUpdater
            {
                get { return updater; }
            }

            #endregion


            #region Protected Methods

            /// <summary>
            /// Post a dynamically generated firmware version to the UI.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // do nothing as data is dynamic
            }

            /// <summary>
            /// Send the version information to the displays.
            /// </summary>
            public void SendVersionData(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                // One row per call, labelled with the owner's display name, the variant
                // description and " Card". The label is rebuilt every time, so it follows
                // HardwareVariant changes.
                VersionListValueEventArgs e =
                    new VersionListValueEventArgs(
                        new[] { new VersionData(FirmwareUpdater.DspDisplayName + " " + FirmwareUpdater.HardwareVariant.ToDescription() + " Card", currentVersion, requiredVersion, status, updateEnabled, "Update", 0, 0, 0, null) });
                // The row only changes through these calls, because Input ignores anything the UI
                // sends back.
                SendToDisplays(e);
            }

            #endregion
        }

        /// <summary>
        /// Class representing the firmware update button activated by the UI.
        /// </summary>
        /// <remarks>
        /// Configuration is:
        /// Var1: action to perform
        /// </remarks>
        private sealed class FirmwareUpdateAssigner : AssignerFunction
        {
            #region Fields

            /// <summary>
            /// Back reference used for the display name and for the version state copied when the
            /// button is pressed.
            /// </summary>
            private readonly SelectionSet updater;

            #endregion


            /// <summary>
            /// Create firmware update antilogger
            /// </summary>
            /// <param name="name"> The name of the assigner. </param>
            /// <param name="updater"> Sound card firmware updater. </param>
            public FirmwareUpdateAssigner(string name, SelectionSet updater)
                : base(name + "Dsp020CardFirmwareUpdate", AssignerRegularity.Normal, 0, 0, DisplayAs.Button, null, InputValidity.Always, OutputValidity.EveryTransmit, DisplayUnits.None, LedColourType.Default, true)
            {
                this.updater = updater;
            }

            #region Properties

            /// <summary>
            /// Firmware updating object.
            /// </summary>
            private SelectionSet FirmwareUpdater
            {
                get { return updater; }
            }

            #endregion


            #region Protected Methods

            /// <summary>
            /// Called whenever the assigner has a valid input from any machine.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // Logged before the busy check, so ignored presses are also recorded.
                traceSource.TraceInformation(
                    "User requested {0} {1} card firmware update.",
                    FirmwareUpdater.DspDisplayName,
                    FirmwareUpdater.HardwareVariant.ToDescription());
                // CompareExchange moves the shared counter from 0 to 1 and returns the old value.
                // A result of 1 means another update holds it, and this press is dropped. The
                // finally block in UpdateFirmware decrements the counter back to 0 when the thread
                // ends.
                if (Interlocked.CompareExchange(ref LineSite.activeSession, 1, 0) == 0) // only one thread can use func
                {
                    // A background thread does not keep the process alive if it exits during
                    // programming. Running on its own thread also keeps Input from waiting while
                    // the cable is programmed.
                    Thread thread = new Thread(UpdateFirmware)
                    {
                        IsBackground = true,
                        Name = "Internal " + FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
                    };
                    // A snapshot taken now, so later IncreaseDeployment or RegisterAssistant calls
                    // do not change what the running thread uses.
                    thread.Start(new UpdateInfo
                    {
                        DspDisplayName = FirmwareUpdater.DspDisplayName,
                        HardwareVariant = FirmwareUpdater.HardwareVariant,
                        CurrentVersion = FirmwareUpdater.CurrentVersion,
                        RequiredVersion = FirmwareUpdater.RequiredVersion
                    });
                    ThreadManager.Add(thread);
                }
                else
                {
                    // hackery, ignore request to update as already updating
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// Update UI come feedback
            /// </summary>
            private void SendProgress(bool inProgress, string message, int percent)
            {
                // Each call sends one progress popup. Every outcome UpdateFirmware reports ends
                // with inProgress false.
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Load new firmware.
            /// </summary>
            /// <param name="argument">Interface structure.</param>
            private void UpdateFirmware(object argument)
            {
                // The finally block frees the one-update counter on every path, including the
                // early failure branches and exceptions not caught below.
                try
                {
                    // A missing argument or one of another type gives null through as, which is
                    // reported as a failure.
                    UpdateInfo updateInfo = argument as UpdateInfo;
                    if (updateInfo == null)
                    {
                        SendProgress(false, "Firmware update failed", 0);
                    }
                    else
                    {
                        // Extracting info into locals to simplify debugging.
                        string dspDisplayName = updateInfo.DspDisplayName + " 020 card";

                        if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(updateInfo.HardwareVariant))
                        {
                            // Checked again on the snapshot, because the button can be pressed
                            // while the stored variant is unknown or unsupported.
                            SendProgress(false, string.Format("Firmware update of {0} failed - invalid hardware revision", dspDisplayName), 0);
                        }
                        else
                        {
                            // Zero in either version matches the cleared state left by
                            // RegisterAssistant or by a failed ReadRequiredVersion.
                            if ((updateInfo.CurrentVersion == 0) || (updateInfo.RequiredVersion == 0))
                            {
                                SendProgress(false, string.Format("Firmware update of {0} failed - invalid current or required version", dspDisplayName), 0);
                            }
                            else
                            {
                                // Get FPGA version list
                                List<string[]> fpgaVersionList;
                                // Each variant maps to a list of alternative device sets;
                                // FindServer needs one whole set present on a single cable.
                                if (!requiredDevices.TryGetValue(updateInfo.HardwareVariant, out fpgaVersionList))
                                {
                                    SendProgress(false, string.Format("Firmware update of {0} failed - unknown firmware devices", dspDisplayName), 0);
                                }
                                else
                                {
                                    // Get BPF file
                                    string programmerFile;
                                    // Only a file name is stored here; the full path is built
                                    // below from the executable directory and FirmwareFolder.
                                    if (!programmerFiles.TryGetValue(updateInfo.HardwareVariant, out programmerFile))
                                    {
                                        SendProgress(false, string.Format("Firmware update of {0} failed - unknown programmer file", dspDisplayName), 0);
                                    }
                                    else
                                    {
                                        // Find the cable
                                        try
                                        {
                                            // Sent before the cable search, so the user sees the
                                            // popup even when the search fails.
                                            SendProgress(true, string.Format("Starting firmware update of {0}", dspDisplayName), 0);

                                            // Throws CableException when cable info cannot be read
                                            // or no cable matches. Control then jumps to the catch
                                            // below with nothing programmed.
                                            string cableName = FindServer(fpgaVersionList);

                                            traceSource.TraceInformation(
                                                "Writing new {0} firmware: revision={1}, current version={2}, required version={3}",
                                                dspDisplayName,
                                                updateInfo.HardwareVariant,
                                                updateInfo.CurrentVersion,
                                                updateInfo.RequiredVersion);

                                            // The percentage stays at 50 for the whole programming
                                            // call; no progress is sent while it runs.
                                            SendProgress(true, string.Format("Updating {0} firmware", dspDisplayName), 50);

                                            // SymbolHelper.DisconnectBitmap receives the matched
                                            // cable name and the full programmer file path, and
                                            // reports success as its bool result.
                                            if (SymbolHelper.DisconnectBitmap(cableName, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, programmerFile)))
                                            {
                                                traceSource.TraceInformation("Update of {0} firmware finished.", dspDisplayName);
                                                // Success sends 100 percent with a message telling
                                                // the user a power cycle is required.
                                                SendProgress(false, string.Format("Firmware update of {0} finished (power cycle required)", dspDisplayName), 100);
                                            }
                                            else
                                            {
                                                traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed.", dspDisplayName);
                                                // A false result from the programming call is
                                                // reported separately from thrown errors, as a
                                                // programming error.
                                                SendProgress(false, string.Format("Firmware update of {0} failed - programming error", dspDisplayName), 0);
                                            }
                                        }
                                        catch (CableException ex)
                                        {
                                            // This catch must stay before the general Exception
                                            // one, so that cable problems get their own "cable not
                                            // found" message.
                                            traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed with: {1}", dspDisplayName, ex.Message);
                                            SendProgress(false, string.Format("Firmware update of {0} failed - cable not found", dspDisplayName), 0);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any other error during the search or programming is
                                            // logged with its message and reported as a plain
                                            // failure.
                                            traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed with: {1}", dspDisplayName, ex.Message);
                                            SendProgress(false, string.Format("Firmware update of {0} failed", dspDisplayName), 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Allow further update requests.
                    Interlocked.Decrement(ref LineSite.activeSession);
                }
            }

            /// <summary>
            /// Find the server connected to a USB blaster cable with the correct FPGA versions.
            /// </summary>
            /// <param name="fpgaVersionList">List of servers to check.</param>
            /// <returns>String identifer of the server.</returns>
            private static string FindServer(List<string[]> fpgaVersionList)
            {
                // Filled by SymbolHelper.RebuildPath, mapping each cable name to the device
                // identifiers found on that cable.
                Dictionary<string, List<string>> cables;
                if (!SymbolHelper.RebuildPath(out cables))
                {
                    // UpdateFirmware reports this as "cable not found", like a failed match.
                    throw new CableException("Could not read USB Blaster info.");
                }

                // For all cables.
                foreach (var cable in cables)
                {
                    // Cables are tried in the dictionary's enumeration order, each one against
                    // every alternative set for the variant.
                    traceSource.TraceInformation("Looking on cable: " + cable.Key);

                    // For all server lists.
                    foreach (string[] serverList in fpgaVersionList)
                    {
                        // Log IDs.
                        traceSource.TraceInformation(serverList.Aggregate("Looking for devices:", (x, y) => string.Format("{0} {1}", x, y)));

                        // Compare lists.
                        if (serverList.Count((m) => cable.Value.Contains(m)) == serverList.Length)
                        {
                            traceSource.TraceInformation("Found cable: {0}", cable.Key);
                            // The first matching cable is returned, and no further cables are
                            // checked.
                            return cable.Key;
                        }
                    }
                }

                // No cable found.
                throw new CableException("Could not find cable with the required devices.");
            }
            #endregion

            #region UpdateInfo Class

            /// <summary>
            /// Class used to hold info on the hardware to program.
            /// </summary>
            private class UpdateInfo
            {
                /// <summary>
                /// Plain holder passed as the thread argument, filled from the owner's state when
                /// the button is pressed.
                /// </summary>
                private string dspDisplayName;
                private ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant;
                private uint currentVersion;
                private uint requiredVersion;

                /// <summary>
                /// String identifer of DSP.
                /// </summary>
                public string DspDisplayName
                {
                    get { return dspDisplayName; }
                    set { dspDisplayName = value; }
                }

                /// <summary>
                /// Card's hardware revision.
                /// </summary>
                public ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant
                {
                    get { return hardwareVariant; }
                    set { hardwareVariant = value; }
                }

                /// <summary>
                /// Current firmware version
                /// </summary>
                public uint CurrentVersion
                {
                    get { return currentVersion; }
                    set { currentVersion = value; }
                }

                /// <summary>
                /// Required firmware version
                /// </summary>
                public uint RequiredVersion
                {
                    get { return requiredVersion; }
                    set { requiredVersion = value; }
                }
            }
            #endregion
        }
    }
}
