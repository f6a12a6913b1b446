/*
 * Tracks the firmware version of the 020-family DSP sound cards and programs new firmware onto
 * them over a USB Blaster cable. SelectQueue stores the detected variant and version, reads that
 * variant's version file to get the required version, and publishes a status row through
 * VersionDataFunction. A user trigger on FirmwareUpdateFunction copies the current state into an
 * UpdateRequest and hands it to a background thread, guarded by a shared busy flag in
 * DriveAttribute. That thread validates the request, finds a cable carrying one of the variant's
 * device sets, and passes the cable and programmer file to EmulatorSet. Three static tables keyed
 * by variant supply the programmer file, the version file and the device sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class ProjectQueue : PRIRORA.AudioEngineLib.DspSoundCardFirmwareUpdater
    {
        #region Private Fields

        /// <summary>
        /// Verbose level, so every Information trace raised during the cable search and programming
        /// is recorded.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);
        /// <summary>
        /// Zero until SelectQueue reads a version file for a variant that passes the checks.
        /// </summary>
        private uint requiredVersion;
        private readonly VersionDataFunction versionData;
        private readonly FirmwareUpdateFunction firmwareUpdate;
        private readonly string dspDisplayName;
        private const string FirmwareDirectory = "MadiMaxFirmware";
        /// <summary>
        /// Both B1 variants share one programmer file; a variant missing from this table makes the
        /// update fail before programming starts.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> ProgrammerFiles = new Dictionary<DspSoundCardHardwareVariant, string>
																	{
                                                                        { DspSoundCardHardwareVariant.DspEp4Cgx75,   "MADIMax.cdf" },
                                                                        { DspSoundCardHardwareVariant.DspEp4Cgx75B1, "MADIMax_5CGXFC9E7F31C8N.cdf" },
                                                                        { DspSoundCardHardwareVariant.DspEp4Cgx50B1, "MADIMax_5CGXFC9E7F31C8N.cdf" },
																	};

        /// <summary>
        /// Version file per variant, read again on every SelectQueue; the B1 variants share one
        /// file here too.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> VersionFiles = new Dictionary<DspSoundCardHardwareVariant, string>
																	{
																		{ DspSoundCardHardwareVariant.DspEp4Cgx75,   "MADIMax_version.txt"                    },
																		{ DspSoundCardHardwareVariant.DspEp4Cgx75B1, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
																		{ DspSoundCardHardwareVariant.DspEp4Cgx50B1, "MADIMax_version_5CGXFC9E7F31C8N.txt" }
																	};

        /// <summary>
        /// Each entry is a list of alternative device sets, and a cable qualifies when it lists
        /// every device of any one set. DspEp4Cgx75 accepts either EP4CGX75 or EP4CGX50 alongside
        /// 5M1270Z/EPM1270. FindCable compares entries as whole strings through List.Contains, so
        /// the bracketed entry must appear on the cable exactly as written.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, List<string[]>> DeviceSets = new Dictionary<DspSoundCardHardwareVariant, List<string[]>>
        {
            {   
                DspSoundCardHardwareVariant.DspEp4Cgx75,
                new List<string[]>
                {
                    new [] { "EP4CGX75", "5M1270Z/EPM1270" },
                    new [] { "EP4CGX50", "5M1270Z/EPM1270" }
                }
            },
            {   
                DspSoundCardHardwareVariant.DspEp4Cgx75B1,
                new List<string[]> { new [] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } }
            },
            {   
                DspSoundCardHardwareVariant.DspEp4Cgx50B1,
                new List<string[]> { new [] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } }
            },
        };

        #endregion Private Fields

        #region Public constructors

        public ProjectQueue(string functionPrefix, string displayName)
        {
            // Assigned before VersionDataFunction is created, because the label built by
            // SendVersionData reads DspDisplayName and HardwareVariant from this instance.
            dspDisplayName = displayName;

            HardwareVariant = DspSoundCardHardwareVariant.DspEp4Cgx75; // until initialised correctly
            CurrentVersion = 0;
            RequiredVersion = 0;

            versionData = new VersionDataFunction(functionPrefix, this);
            // Publishes a disconnected row before SelectQueue is first called.
            versionData.SendVersionData(string.Empty, string.Empty, "Error: Not connected", false);
            firmwareUpdate = new FirmwareUpdateFunction(functionPrefix, this);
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
        /// The required version is read again on every call because the version file depends on the
        /// variant. It is reset to 0 first, so an unsupported variant leaves 0 and a later update
        /// request fails its version check. Status precedence is then: missing file, then current
        /// version 0 or 1, then equal or differing versions. For example, current 3 against
        /// required 5 enables the update and shows the install-notes prompt.
        /// </summary>
        internal override void SelectQueue(DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;
            RequiredVersion = 0;

            if (!HardwareVariant.Is020HardwareVariant())
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{DspDisplayName} unsupported sound card hardware variant: {HardwareVariant.ToDescription()}");
                versionData.SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            RequiredVersion = ReadRequiredVersion();
            if (RequiredVersion == 0)
            {
                versionData.SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 count as no version reported by the card.
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{DspDisplayName} 020 card firmware current version is missing: {CurrentVersion}");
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
                versionData.SendVersionData(currVersionStr, reqVersionStr, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Resets all state, so an update requested after the connection is lost fails validation
        /// on its zero versions.
        /// </summary>
        internal override void DeleteNetwork()
        {
            HardwareVariant = DspSoundCardHardwareVariant.DspEp4Cgx75; // until initialised correctly
            CurrentVersion = 0;
            RequiredVersion = 0;
            versionData.SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Returns 0 when update files are not accessible, the variant has no version file, the
        /// file has fewer than two lines, or reading or parsing fails. Otherwise it returns the
        /// second line parsed as uint, so a file of 'header' then '57' gives 57.
        /// </summary>
        private uint ReadRequiredVersion()
        {
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                if (!VersionFiles.TryGetValue(HardwareVariant, out var versionFile))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $"{DspDisplayName} unsupported sound card hardware variant: {HardwareVariant.ToDescription()}");
                    return 0;
                }

                string versionPath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirectory, versionFile);

                try
                {
                    using (var stream = new StreamReader(versionPath))
                    {
                        stream.ReadLine();
                        string currString = stream.ReadLine();
                        if (currString != null)
                        {
                            return uint.Parse(currString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionPath, ex.Message);
                }
            }

            return 0;
        }

        #endregion Private methods

        #region Private classes

        // ReSharper disable InconsistentNaming


        /// <summary>
        /// Reports current firmware versions and required firmware versions.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            #region Private properties

            private ProjectQueue FirmwareUpdater => firmwareUpdater;

            #endregion

            #region Constructors

            public VersionDataFunction(string functionPrefix, ProjectQueue updater) :
                base(functionPrefix + "Dsp020CardVersionData", AssignerRegularity.EventRegular, 0, 0, DisplayAs.FirmwareUpdater, null, InputValidity.Parameterless, OutputValidity.ReadOnly, DisplayUnits.None, LedColourType.None, true)
            {
                firmwareUpdater = updater;
            }

            #endregion

            #region Public methods

            /// <summary>
            /// The label uses the description of HardwareVariant, so it follows the most recent
            /// SelectQueue or DeleteNetwork.
            /// </summary>
            public void SendVersionData(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                VersionListValueEventArgs versionList = new VersionListValueEventArgs(new[] 
				{
					new VersionData($"{FirmwareUpdater.DspDisplayName} {FirmwareUpdater.HardwareVariant.ToDescription()} Card",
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
            private readonly ProjectQueue firmwareUpdater;

            #endregion
        }


        /// <summary>
        /// Commands the Dsp020CardFirmwareUpdater to update the firmware on the sound card
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            #region Private properties

            private ProjectQueue FirmwareUpdater => firmwareUpdater;

            #endregion

            #region Constructors

            public FirmwareUpdateFunction(string functionPrefix, ProjectQueue updater) :
                base(functionPrefix + "Dsp020CardFirmwareUpdate", AssignerRegularity.EventRegular, 0, 0, DisplayAs.FirmwareUpdate, null, InputValidity.ZeroNonZero, OutputValidity.ReadOnly, DisplayUnits.None, LedColourType.None, true)
            {
                firmwareUpdater = updater;
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Stays on the caller's thread only long enough to claim the flag and start the
            /// worker. The UpdateRequest copies the four values at this moment, so a later
            /// SelectQueue or DeleteNetwork does not change an update already running.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "User requested {0} {1} card firmware update.", FirmwareUpdater.DspDisplayName, FirmwareUpdater.HardwareVariant.ToDescription());

                // Claims the shared busy flag by moving it from 0 to 1 in one atomic step, so only
                // one update thread can run at a time. The flag is released by UpdateFirmware on
                // every exit path.
                if (Interlocked.CompareExchange(ref DriveAttribute.queryHeader, 1, 0) == 0)
                {
                    // A background thread, so it does not keep the process alive at shutdown.
                    Thread updateThread = new Thread(UpdateFirmware)
                    {
                        IsBackground = true, 
                        Name = $"Internal {FirmwareUpdater.DspDisplayName} 020 Card Firmware Update"
                    };
                    updateThread.Start(new UpdateRequest
                    {
                        DspDisplayName = FirmwareUpdater.DspDisplayName,
                        HardwareVariant = FirmwareUpdater.HardwareVariant,
                        CurrentVersion = FirmwareUpdater.CurrentVersion,
                        RequiredVersion = FirmwareUpdater.RequiredVersion
                    });

                    ThreadManager.Add(updateThread);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            #endregion

            #region Private methods

            private void SendProgress(bool inProgress, string message, int percent)
            {
                var progress = new ProgressPopupValueEventArgs(inProgress, message, percent, null);
                SendToDisplays(progress);
            }

            /// <summary>
            /// Runs on the update thread. Every early return below happens before the try block, so
            /// each releases the busy flag itself; otherwise it is released in the finally block.
            /// </summary>
            private void UpdateFirmware(object state)
            {
                ThreadManager.Add(default(string));
                // Input always passes an UpdateRequest; this branch covers any other state object.
                var request = state as UpdateRequest;
                if (request == null)
                {
                    SendProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                    return;
                }

                string dspDisplayName = request.DspDisplayName + " 020 card";
                if (!request.HardwareVariant.Is020HardwareVariant())
                {
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed - invalid hardware revision", 0);
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                    return;
                }
                // Checks the copied values, not the live fields, so a request made before a
                // successful SelectQueue carries zero versions and stops here.
                if (request.CurrentVersion == 0 || request.RequiredVersion == 0)
                {
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed - invalid current or required version", 0);
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                    return;
                }
                // A variant can pass Is020HardwareVariant and still lack a table entry; each such
                // gap gets its own message.
                if (!DeviceSets.TryGetValue(request.HardwareVariant, out List<string[]> deviceSets))
                {
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed - unknown firmware devices", 0);
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                    return;
                }
                if (!ProgrammerFiles.TryGetValue(request.HardwareVariant, out string programmerFile))
                {
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed - unknown programmer file", 0);
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                    return;
                }
				var programmerPath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirectory, programmerFile);

                try
                {
                    SendProgress(true, $"Starting firmware update of {dspDisplayName}", 0);
					
                    // When no cable matches, FindCable throws CableException, which reaches the
                    // cable-not-found handler below before any programming starts.
                    var cable = FindCable(deviceSets);
                    traceSource.TraceEvent(TraceEventType.Information, 0, $"Writing new {dspDisplayName} firmware: revision={request.HardwareVariant}, current version={request.CurrentVersion}, required version={request.RequiredVersion}");

                    // 50% is a fixed midpoint shown before programming, with no finer progress
                    // after it.
                    SendProgress(true, $"Updating {dspDisplayName} firmware", 50);
					
					// The boolean result alone decides the outcome; only true reports 100% and
					// asks for a power cycle.
					if (EmulatorSet.ConnectEmulator(cable, programmerPath))
					{
						traceSource.TraceEvent(TraceEventType.Information, 0, "Update of {0} firmware finished.", dspDisplayName);
						SendProgress(false, $"Firmware update of {dspDisplayName} finished (power cycle required)", 100);
					}
					else
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed.", dspDisplayName);
						SendProgress(false, $"Firmware update of {dspDisplayName} failed - programming error", 0);
					}
                }
                catch (CableException ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed with: {1}", dspDisplayName, ex.Message);
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed - cable not found", 0);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Update of {0} firmware failed with: {1}", dspDisplayName, ex.Message);
                    SendProgress(false, $"Firmware update of {dspDisplayName} failed", 0);
                }
                finally
                {
                    // The only release for the paths that reach the try block, whether programming
                    // succeeded, returned false or threw.
                    Interlocked.Decrement(ref DriveAttribute.queryHeader);
                }
            }

            /// <summary>
            /// Searches cables in the order the dictionary yields them and, for each cable, the
            /// device sets in table order. It returns the first cable name whose device list
            /// contains every entry of a set. For example, a cable listing EP4CGX50 and
            /// 5M1270Z/EPM1270 fails the first DspEp4Cgx75 set but passes the second.
            /// </summary>
            private static string FindCable(List<string[]> deviceSets)
            {
                // A false result means the cable list could not be read at all, which is reported
                // as a cable failure.
                if (!EmulatorSet.FreeCondition(out Dictionary<string, List<string>> cables))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                foreach (var cable in cables)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, $"Looking on cable: {cable.Key}");

                    foreach (var devices in deviceSets)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, devices.Aggregate("Looking for devices:", (text, device) => $"{text} {device}"));

                        // Counts how many of the set's entries appear on the cable; a count equal
                        // to the set length means all are present, and extra devices on the cable
                        // do not prevent a match.
                        if (devices.Count(device => cable.Value.Contains(device)) == devices.Length)
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "Found cable: {0}", cable.Key);
                            return cable.Key;
                        }
                    }
                }
				
                // Reached when the cable list is empty or no cable matches any set.
                throw new CableException("Could not find cable with the required devices.");
            }

            #endregion
        }

        // ReSharper restore InconsistentNaming

        #endregion

        #region Private classes

        private class UpdateRequest
        {
            /// <summary>
            /// Copy of the updater's state, handed to the worker thread as its start argument.
            /// </summary>
            public string DspDisplayName { get; set; }
            public DspSoundCardHardwareVariant HardwareVariant { get; set; }
            public uint CurrentVersion { get; set; }
            public uint RequiredVersion { get; set; }
        }
        #endregion
    }
}
