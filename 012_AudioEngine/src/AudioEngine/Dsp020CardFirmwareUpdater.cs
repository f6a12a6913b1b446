/*
 * Compares the firmware version on a 020 DSP sound card with the version in a file next to the
 * executable, shows the result through VersionDisplay, and runs reprogramming through
 * UpdateTrigger on a background thread. AddXmlFile is called when card details arrive: it stores
 * the variant and current version, reads the required version and chooses the status text.
 * IncreaseConnection returns the updater to its not-connected state. UpdateTrigger.Input copies
 * the outer state into an UpdateParameters snapshot and starts RunUpdate. RunUpdate checks the
 * snapshot, finds a matching USB Blaster cable and programs the card. A static flag changed
 * through Interlocked lets only one update run at a time.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioEngineLib.UsbBlaster;

    using PRIRORA.AssignerLib;

    using PRIRORA.NetworkTypes;

    using PRIRORA.RalneRen;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Firmware updater for DSP 020.
    /// </summary>
    internal sealed class Dsp020CardFirmwareUpdater : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Static, so every updater instance and both nested classes write to the same trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

        /// <summary>
        /// RunUpdate combines this file name with Location under the executable directory. RevC and
        /// RevE use the same file. A variant missing here fails the update with "unknown programmer
        /// file".
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> ProgrammerFile =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            {
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Rev10, "MADIMax.cdf" },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevC, "MADIMax_5CGXFC9E7F31C8N.cdf" },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevE, "MADIMax_5CGXFC9E7F31C8N.cdf" },
            };

        /// <summary>
        /// Read by ReadRequiredVersion. RevC and RevE share one version file, so they always get
        /// the same required version.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> VersionFile =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            {
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Rev10, "MADIMax_version.txt" },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevC, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevE, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
            };

        /// <summary>
        /// For each variant, a list of alternative device-name sets. A cable matches when it
        /// reports every name in one set. Rev10 accepts either of two sets. FindCable compares each
        /// entry with List.Contains, so an entry such as the one with parentheses and dots must
        /// appear exactly as written in the cable's device list.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>> Programming =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
                {
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Rev10,
                        new List<string[]> { new[] { "EP4CGX75", "5M1270Z/EPM1270" }, new[] { "EP4CGX50", "5M1270Z/EPM1270" } }
                    },
                    { 
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevC, 
                        new List<string[]> { new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } } 
                    },
                    { 
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.RevE, 
                        new List<string[]> { new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } } 
                    },
                };

        /// <summary>
        /// Subfolder of the executable directory that holds both the version files and the
        /// programmer files.
        /// </summary>
        private const string Location = "MadiMaxFirmware";

        private readonly string dspDisplayName;

        /// <summary>
        /// Zero means no usable required version. RunUpdate refuses to start when its snapshot
        /// holds zero.
        /// </summary>
        private uint requiredVersion;

        private readonly VersionDisplay versionDisplay;

        private readonly UpdateTrigger updateTrigger;

        /// <summary>
        /// Starts in the same state that IncreaseConnection restores: Rev10, current and required
        /// version zero.
        /// </summary>
        public Dsp020CardFirmwareUpdater(string aePath, string dspDisplayName)
        {
            this.dspDisplayName = dspDisplayName;
            this.HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Rev10;
            this.CurrentVersion = 0;
            this.requiredVersion = 0;

            // VersionDisplay.ShowVersion reads DspDisplayName and HardwareVariant back from this
            // updater, so both must be set before the ShowVersion call on the next line.
            this.versionDisplay = new VersionDisplay(aePath, this);
            this.versionDisplay.ShowVersion(string.Empty, string.Empty, "Error: Not connected", false);

            this.updateTrigger = new UpdateTrigger(aePath, this);
        }

        /// <summary>
        /// Private, but UpdateTrigger reads it when it builds its snapshot, because nested classes
        /// can see private members.
        /// </summary>
        private uint RequiredVersion
        {
            get
            {
                return this.requiredVersion;
            }

            set
            {
                this.requiredVersion = value;
            }
        }

        private string DspDisplayName
        {
            get
            {
                return this.dspDisplayName;
            }
        }

        /// <summary>
        /// Add uploaded configuration file
        /// </summary>
        /// <param name="dspHardwareVariant">Hardware variant of DSP card</param>
        /// <param name="dspFirmwareVersion">Existing firmware version</param>
        internal override void AddXmlFile(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant dspHardwareVariant, uint dspFirmwareVersion)
        {
            // Variant and version are stored before any check, so the error texts below show the
            // newly reported variant.
            this.HardwareVariant = dspHardwareVariant;
            this.CurrentVersion = dspFirmwareVersion;
            // Reset first so that a required version left over from an earlier call cannot reach
            // an update started after one of the error returns below.
            this.RequiredVersion = 0;

            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(dspHardwareVariant))
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    this.DspDisplayName + " unsupported sound card hardware variant: "
                    + this.HardwareVariant.ToDescription());
                this.versionDisplay.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            // Zero covers every failure in ReadRequiredVersion: update files turned off, unknown
            // variant, missing or unreadable file, fewer than two lines, or a line that does not
            // parse.
            this.RequiredVersion = this.ReadRequiredVersion();
            if (this.RequiredVersion == 0)
            {
                this.versionDisplay.ShowVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // A current version of 1 is treated as missing, the same as 0. RunUpdate rejects only
            // 0.
            if (this.CurrentVersion == 0 || this.CurrentVersion == 1)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    this.DspDisplayName + " 020 card firmware current version is missing: " + this.CurrentVersion);
                this.versionDisplay.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            // Invariant culture keeps the displayed numbers free of locale-specific formatting.
            string currentVersion = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string requiredVersion = this.RequiredVersion.ToString(CultureInfo.InvariantCulture);
            // Only exact equality counts as up to date. For example, current 12 with required 10
            // still shows the update prompt.
            if (this.CurrentVersion == this.RequiredVersion)
            {
                this.versionDisplay.ShowVersion(currentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                // The only call that passes true for updateAvailable. UpdateTrigger.Input does not
                // check this flag itself.
                this.versionDisplay.ShowVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// The server connection was lost
        /// </summary>
        internal override void IncreaseConnection()
        {
            // Restores the constructor's state, so a later update request fails in RunUpdate on
            // its zero versions.
            this.HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Rev10;
            this.CurrentVersion = 0;
            this.RequiredVersion = 0;
            this.versionDisplay.ShowVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        // Read the required version from the second line of the version file
        private uint ReadRequiredVersion()
        {
            uint requiredVersion = 0;

            // When update-file access is off, the method returns 0 without tracing anything.
            if (ProcessUtil.AccessUpdateFiles)
            {
                string projectPath;
                // A 020 variant with no entry here is logged and yields 0, which AddXmlFile shows
                // as a missing update file.
                if (!VersionFile.TryGetValue(this.HardwareVariant, out projectPath))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        this.DspDisplayName + " unsupported sound card hardware variant: "
                        + this.HardwareVariant.ToDescription());
                    return 0;
                }

                // For Rev10 this becomes the executable directory, then MadiMaxFirmware, then
                // MadiMax_version.txt.
                string path = Path.Combine(ProcessUtil.ExecutableDirectory, Location, projectPath);
                try
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        // The first line is skipped; only the second line holds the required
                        // version.
                        reader.ReadLine();

                        // ReadLine returns null when the file has only one line, and the result
                        // then stays 0.
                        string versionString2 = reader.ReadLine();
                        if (versionString2 != null)
                        {
                            // uint.Parse throws on text that is not a non-negative integer within
                            // uint range. The catch below then leaves the result at 0, because the
                            // assignment never happens.
                            requiredVersion = uint.Parse(versionString2);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a missing file, is logged with the full path, and
                    // the method still returns normally.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", path, e.Message);
                }
            }

            return requiredVersion;
        }

        /// <summary>
        /// Displays the firmware versions
        /// </summary>
        private sealed class VersionDisplay : AssignerFunction
        {
            /// <summary>
            /// The owning reference to sound card firmware function.
            /// </summary>
            private readonly Dsp020CardFirmwareUpdater firmwareUpdater;

            /// <summary>
            /// The function's path is aePath with "Dsp020CardVersionData" appended directly, with
            /// no separator added.
            /// </summary>
            public VersionDisplay(string aePath, Dsp020CardFirmwareUpdater firmwareUpdater)
                : base(aePath + "Dsp020CardVersionData", AssignerRegularity.Static, 0, 0, DisplayAs.VersionData, null, InputValidity.Never, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
            {
                this.firmwareUpdater = firmwareUpdater;
            }
            
            /// <summary>
            /// Gets node instance reference.
            /// </summary>
            private Dsp020CardFirmwareUpdater FirmwareUpdater
            {
                get
                {
                    return this.firmwareUpdater;
                }
            }

            /// <summary>
            /// Sends the version data to the displays.
            /// </summary>
            public void ShowVersion(string currentVersion, string requiredVersion, string status, bool updateAvailable)
            {
                // Always sends a single VersionData entry, titled from the updater's current
                // display name and variant plus "Card".
                VersionListValueEventArgs avd = new VersionListValueEventArgs(
                    new[]
                        {
                            new VersionData(
                                this.FirmwareUpdater.DspDisplayName + " " + this.FirmwareUpdater.HardwareVariant.ToDescription() + " Card", currentVersion, requiredVersion, status, updateAvailable, 0, 0, 0)
                        });
                this.SendToDisplays(avd);
            }

            /// <inheritdoc />
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Initiates firmware update
        /// </summary>
        private sealed class UpdateTrigger : AssignerFunction
        {
            /// <summary>
            /// The owning reference to sound card firmware function.
            /// </summary>
            private readonly Dsp020CardFirmwareUpdater firmwareUpdater;

            /// <summary>
            /// The function's path is aePath with "Dsp020CardFirmwareUpdate" appended directly. Its
            /// display type is a progress popup, which SendProgress feeds.
            /// </summary>
            public UpdateTrigger(string aePath, Dsp020CardFirmwareUpdater firmwareUpdater)
                : base(aePath + "Dsp020CardFirmwareUpdate", AssignerRegularity.Static, 0, 0, DisplayAs.ProgressPopup, null, InputValidity.Always, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
            {
                this.firmwareUpdater = firmwareUpdater;
            }
            
            /// <summary>
            /// Gets node instance reference.
            /// </summary>
            private Dsp020CardFirmwareUpdater FirmwareUpdater
            {
                get
                {
                    return this.firmwareUpdater;
                }
            }

            /// <inheritdoc />
            protected override void Input(ValueEventArgs e)
            {
                // Any input starts the request; the value in e is never examined.
                TraceSource.TraceEvent(TraceEventType.Information, 0, "User requested {0} {1} card firmware update.", this.FirmwareUpdater.DspDisplayName, this.FirmwareUpdater.HardwareVariant.ToDescription());

                // Atomically sets the shared flag from 0 to 1. Only a caller that finds 0 starts a
                // thread, and that thread then owns the flag. Every exit path of RunUpdate
                // decrements it exactly once, back to 0. Because the flag is static, it also
                // blocks updates requested through other updater instances.
                if (Interlocked.CompareExchange(ref BitmapTable.wrapperLength, 1, 0) == 0)
                {
                    // A background thread, so a running update does not keep the process alive at
                    // exit.
                    Thread thread = new Thread(this.RunUpdate)
                                        {
                                            IsBackground = true, 
                                            Name = "Internal " + this.FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
                                        };
                    // The snapshot is taken on the calling thread before the thread starts, so
                    // later AddXmlFile or IncreaseConnection calls do not change a running update.
                    UpdateParameters updateParameters = new UpdateParameters
                                              {
                                                  DspDisplayName = this.FirmwareUpdater.DspDisplayName, 
                                                  HardwareVariant = this.FirmwareUpdater.HardwareVariant, 
                                                  CurrentVersion = this.FirmwareUpdater.CurrentVersion, 
                                                  RequiredVersion = this.FirmwareUpdater.RequiredVersion
                                              };
                    thread.Start(updateParameters);
                    ThreadManager.Add(thread);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// Send update progress start/stop message
            /// </summary>
            private void SendProgress(bool inProgress, string message, int percent)
            {
                this.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            /// <summary>
            /// Performs the firmware update
            /// </summary>
            private void RunUpdate(object state)
            {
                // The early returns before the try block release the flag themselves, because the
                // finally below covers only the try block.
                UpdateParameters updateParameters = state as UpdateParameters;
                if (updateParameters == null)
                {
                    this.SendProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                    return;
                }

                string title = updateParameters.DspDisplayName + " 020 card";

                // The variant is checked again because the snapshot can differ from the state
                // AddXmlFile checked, for example after a connection loss reset it.
                if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(updateParameters.HardwareVariant))
                {
                    this.SendProgress(false, "Firmware update of " + title + " failed - invalid hardware revision", 0);
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                    return;
                }

                // Zero here can come from a connection loss or from an AddXmlFile error path
                // before the request was made.
                if (updateParameters.CurrentVersion == 0 || updateParameters.RequiredVersion == 0)
                {
                    this.SendProgress(false, "Firmware update of " + title + " failed - invalid current or required version", 0);
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                    return;
                }

                List<string[]> deviceList;
                if (!Programming.TryGetValue(updateParameters.HardwareVariant, out deviceList))
                {
                    this.SendProgress(false, "Firmware update of " + title + " failed - unknown firmware devices", 0);
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                    return;
                }

                string programmerFile;
                if (!ProgrammerFile.TryGetValue(updateParameters.HardwareVariant, out programmerFile))
                {
                    this.SendProgress(false, "Firmware update of " + title + " failed - unknown programmer file", 0);
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                    return;
                }

                try
                {
                    // Progress moves 0, then 50, then 100. No progress is sent while DeployCommand
                    // runs.
                    this.SendProgress(true, "Starting firmware update of " + title, 0);

                    // Read list of devices
                    string usbCableId = FindCable(deviceList);

                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Writing new " + title + " firmware: revision=" + updateParameters.HardwareVariant
                        + ", current version=" + updateParameters.CurrentVersion
                        + ", required version=" + updateParameters.RequiredVersion);

                    this.SendProgress(true, "Updating " + title + " firmware", 50);

                    // DeployCommand returns false on a programming failure. That case is reported
                    // without an exception.
                    if (TeltanexService.DeployCommand(usbCableId, Path.Combine(ProcessUtil.ExecutableDirectory, Location, programmerFile)))
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "Update of " + title + " firmware finished.");
                        this.SendProgress(
                            false, "Firmware update of " + title + " finished (power cycle required)", 100);
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + title + " firmware failed.");
                        this.SendProgress(false, "Firmware update of " + title + " failed - programming error", 0);
                    }
                }
                catch (CableException ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + title + " firmware failed with: {0}", ex.Message);
                    this.SendProgress(false, "Firmware update of " + title + " failed - cable not found", 0);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Update of " + title + " firmware failed with: {0}", ex.Message);
                    this.SendProgress(false, "Firmware update of " + title + " failed", 0);
                }
                finally
                {
                    // Releases the flag taken in Input for every outcome inside the try block,
                    // including exceptions.
                    Interlocked.Decrement(ref BitmapTable.wrapperLength);
                }
            }

            /// <summary>
            /// Read list of connected programmers
            /// </summary>
            /// <param name="deviceList">
            /// List of device name sets of USB Blaster devices, searches for these devices.
            /// </param>
            /// <returns>
            /// Returns USB Blaster name when a cable with given list of devices is attached
            /// </returns>
            private static string FindCable(List<string[]> deviceList)
            {
                Dictionary<string, List<string>> cableList;
                // Fills a map from each cable name to the device names reported on that cable.
                if (!TeltanexService.AttachDialog(out cableList))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                // Cables are tried in the dictionary's enumeration order, and the first cable that
                // matches any device set is returned.
                foreach (var c in cableList)
                {
                    // Local copy used by the Count lambda on the matching line below.
                    var cc = c;
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Looking on cable: " + cc.Key);

                    foreach (var d in deviceList)
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            d.Aggregate("Looking for devices:", (a, m) => a + " " + m));
                        // Counts the set's names found on this cable; the set matches only when
                        // all of them are present. For example, Rev10's first set needs both
                        // EP4CGX75 and 5M1270Z/EPM1270; a cable reporting only EP4CGX75 gives a
                        // count of 1, not 2.
                        if (d.Count(s => cc.Value.Contains(s)) == d.Length)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "Found cable: {0}", cc.Key);
                            return cc.Key;
                        }
                    }
                }

                // Also reached when the cable list is empty.
                throw new CableException("Could not find cable with the required devices.");
            }

            /// <summary>
            /// A plain value holder, built fresh for each accepted request and passed to the thread
            /// as its start argument.
            /// </summary>
            private class UpdateParameters
            {
                private string dspDisplayName;

                private ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant;

                private uint currentVersion;

                private uint requiredVersion;

                public UpdateParameters()
                {
                }

                public string DspDisplayName
                {
                    get
                    {
                        return this.dspDisplayName;
                    }

                    set
                    {
                        this.dspDisplayName = value;
                    }
                }

                public ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant
                {
                    get
                    {
                        return this.hardwareVariant;
                    }

                    set
                    {
                        this.hardwareVariant = value;
                    }
                }

                public uint CurrentVersion
                {
                    get
                    {
                        return this.currentVersion;
                    }

                    set
                    {
                        this.currentVersion = value;
                    }
                }

                public uint RequiredVersion
                {
                    get
                    {
                        return this.requiredVersion;
                    }

                    set
                    {
                        this.requiredVersion = value;
                    }
                }
            }
        }
    }
}
