/*
 * Checks and applies firmware updates for one DSP 020 sound card, and reports the results through
 * two assigner functions. CleanNetwork records the card's hardware variant and current version,
 * reads the required version from a text file beside the executable, and posts a status row
 * through VersionDataFunction; ViewPlugin clears that state and shows a connection-lost status.
 * When a user request reaches FirmwareUpdateFunction, it copies this state and starts a background
 * thread. That thread looks up the variant's device sets and programmer file, finds a USB Blaster
 * cable carrying those devices, programs the card and sends progress popups. A shared flag lets
 * only one update run at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using Options;

namespace AudioEngine
{
    internal sealed class ConfigSerializer : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// The trace source name is not the class name, so search the logs for this string, not for
        /// ConfigSerializer.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

        /// <summary>
        /// Subfolder of the executable directory that holds both the version files and the
        /// programmer files; UpdateStore and RunUpdate each join it to
        /// ProcessUtil.ExecutableDirectory.
        /// </summary>
        private const string FirmwareFolder = "MadiMaxFirmware";

        /// <summary>
        /// Programmer file for each hardware variant, passed to DeviceDictionary.DisconnectEditor
        /// in RunUpdate. ProductionFpga and ClockControl share one file; a variant missing here
        /// makes an update fail with the unknown programmer file message.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            ProgrammerFiles = new Dictionary
                <ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
                {
                    { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown, "MADIMax.cdf" },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ProductionFpga,
                        "MADIMax_5CGXFC9E7F31C8N.cdf"
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ClockControl,
                        "MADIMax_5CGXFC9E7F31C8N.cdf"
                    }
                };

        /// <summary>
        /// Version text file for each variant, read by UpdateStore, which takes the required
        /// version from the second line. A variant without an entry yields required version 0,
        /// which CleanNetwork reports as a missing update file.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            VersionFiles = new Dictionary
                <ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
                {
                    { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown, "MADIMax_version.txt" },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ProductionFpga,
                        "MADIMax_version_5CGXFC9E7F31C8N.txt"
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ClockControl,
                        "MADIMax_version_5CGXFC9E7F31C8N.txt"
                    }
                };

        /// <summary>
        /// For each variant, the alternative sets of device names a cable must report; FindCable
        /// accepts a cable when every name of any one set is on it. FindCable compares names by
        /// exact string equality, so each entry must equal the reported text character for
        /// character.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
            FirmwareDevices = new Dictionary
                <ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>>
            {
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown, new List
                        <string[]>
                    {
                        new[] { "EP4CGX75", "5M1270Z/EPM1270" },
                        new[] { "EP4CGX50", "5M1270Z/EPM1270" }
                    }
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ProductionFpga, new List
                        <string[]>
                    {
                        new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" }
                    }
                },
                {
                    ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ClockControl, new List
                        <string[]>
                    {
                        new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" }
                    }
                }
            };

        /// <summary>
        /// Required version set by the last CleanNetwork; 0 means unknown, and RunUpdate refuses to
        /// start while it is 0.
        /// </summary>
        private uint requiredVersion;

        private readonly VersionDataFunction versionData;
        private readonly FirmwareUpdateFunction firmwareUpdate;
        private readonly string dspDisplayName;

        /// <summary>
        /// The display name is stored before versionData is built because UpdateDisplay reads it,
        /// and HardwareVariant, to label its row. The first row therefore shows the Unknown variant
        /// with a not-connected status. functionPrefix is put in front of both assigner function
        /// names.
        /// </summary>
        public ConfigSerializer(string functionPrefix, string displayName)
        {
            dspDisplayName = displayName;
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown;
            CurrentVersion = 0;
            RequiredVersion = 0;
            versionData = new VersionDataFunction(functionPrefix, this);
            versionData.UpdateDisplay(string.Empty, string.Empty, "Error: Not connected", false);
            firmwareUpdate = new FirmwareUpdateFunction(functionPrefix, this);
        }

        private uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }
            set
            {
                requiredVersion = value;
            }
        }

        private string DspDisplayName
        {
            get
            {
                return dspDisplayName;
            }
        }

        /// <summary>
        /// Status is chosen in this order: unsupported variant, no readable required version,
        /// current version 0 or 1, equal versions, otherwise update offered. Versions are only
        /// compared for equality, so a card newer than the file is offered the update too; for
        /// example, current 15 with required 14 shows the update prompt. RequiredVersion is cleared
        /// first, so any early return leaves it at 0, which blocks RunUpdate.
        /// </summary>
        internal override void CleanNetwork(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant,
            uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;
            RequiredVersion = 0;

            // An unsupported variant shows the same "No current version" text as a bad current
            // version; only the log tells the two apart.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported sound card hardware variant: " +
                    HardwareVariant.ToDescription());

                versionData.UpdateDisplay(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            // UpdateStore looks up HardwareVariant, so the assignment at the top of this method
            // must come first.
            RequiredVersion = UpdateStore();

            if (RequiredVersion == 0)
            {
                versionData.UpdateDisplay(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Treat 0 & 1 as invalid HW revisions
            if (CurrentVersion == 0 || CurrentVersion == 1)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " 020 card firmware current version is missing: " + CurrentVersion);
                versionData.UpdateDisplay(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            var currentString = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            var requiredString = RequiredVersion.ToString(CultureInfo.InvariantCulture);

            // The update button is enabled only on the final path below; every earlier outcome
            // passes false.
            if (CurrentVersion == RequiredVersion)
            {
                versionData.UpdateDisplay(currentString, requiredString, "Up to date", false);
                return;
            }

            versionData.UpdateDisplay(currentString, requiredString,
                "Press and hold button to start update (refer to install notes)", true);
        }

        /// <summary>
        /// Returns to the not-connected state. With both versions at 0, any update started
        /// afterwards stops at RunUpdate's version check.
        /// </summary>
        internal override void ViewPlugin()
        {
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown;
            CurrentVersion = 0;
            RequiredVersion = 0;
            versionData.UpdateDisplay(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        // Read the text file to get the required version
        private uint UpdateStore()
        {
            if (!PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                return 0;
            }

            string versionFile;

            if (!VersionFiles.TryGetValue(HardwareVariant, out versionFile))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                return 0;
            }

            var versionFilePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, versionFile);

            try
            {
                using (var sr = new StreamReader(versionFilePath))
                {
                    // The first line is read and thrown away; only the second line is used.
                    sr.ReadLine();

                    var productVersion = sr.ReadLine(); //Versioning::DspRev

                    if (productVersion != null)
                    {
                        // uint.Parse throws on text that is not a number, on a negative number or
                        // on a value above uint.MaxValue; the catch below turns each of these into
                        // a return of 0.
                        return uint.Parse(productVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersions: file '{0}' failed with '{1}'", versionFilePath, ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Assigner function that only outputs: it publishes one version row for the card and takes
        /// no input.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            private readonly ConfigSerializer firmwareUpdater;

            public VersionDataFunction(string functionPrefix,
                ConfigSerializer updater) : base(functionPrefix + "Dsp020CardVersionData",
                AssignerRegularity.ExternalDisplay, 0, 0, DisplayAs.Dsp020Version, null,
                InputValidity.DoesNotUseInput, OutputValidity.OutputRequired, DisplayUnits.Unspecified,
                LedColourType.Green, true)
            {
                firmwareUpdater = updater;
            }

            private ConfigSerializer FirmwareUpdater
            {
                get
                {
                    return firmwareUpdater;
                }
            }

            /// <summary>
            /// Sends one VersionData row labelled with the display name, the variant description
            /// and "Card", along with the given versions and status; canUpdate decides whether the
            /// row offers its Update action. The label reads HardwareVariant at call time, so
            /// callers set the variant before calling.
            /// </summary>
            public void UpdateDisplay(string currentVersion, string requiredVersion, string status, bool canUpdate)
            {
                var versionList = new VersionListValueEventArgs(new[] { new VersionData(
                    FirmwareUpdater.DspDisplayName + " " + FirmwareUpdater.HardwareVariant.ToDescription() + " Card",
                    currentVersion, requiredVersion, status, canUpdate, "Update", 0, 0, 0) });

                SendToDisplays(versionList);
            }

            protected override void Input(ValueEventArgs e)
            {
                // Ignore input
            }
        }

        /// <summary>
        /// Assigner function whose input is the user's request to start the update and whose output
        /// carries the progress popups.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly ConfigSerializer firmwareUpdater;

            public FirmwareUpdateFunction(string functionPrefix,
                ConfigSerializer updater) : base(functionPrefix + "Dsp020CardFirmwareUpdate",
                AssignerRegularity.ExternalDisplay, 0, 0, DisplayAs.Dsp020Update, null,
                InputValidity.InputOptional, OutputValidity.OutputRequired, DisplayUnits.Unspecified,
                LedColourType.Green, true)
            {
                firmwareUpdater = updater;
            }

            private ConfigSerializer FirmwareUpdater
            {
                get
                {
                    return firmwareUpdater;
                }
            }

            /// <summary>
            /// Starts at most one update at a time. The flag moves from 0 to 1 atomically, and
            /// RunUpdate moves it back on every exit. Any request made while the flag is 1 is
            /// dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "User requested {0} {1} card firmware update.", FirmwareUpdater.DspDisplayName,
                    FirmwareUpdater.HardwareVariant.ToDescription());

                if (Interlocked.CompareExchange(ref ActionSite.captionID, 1, 0) == 0)
                {
                    // A background thread, so a running update does not keep the process alive
                    // when it exits.
                    var updaterThread =
                        new Thread(RunUpdate)
                        {
                            IsBackground = true,
                            Name = "Internal " + FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update"
                        };

                    // The card state is copied into UpdateParameters at request time, so a later
                    // CleanNetwork or ViewPlugin call does not change the values the running
                    // update uses.
                    updaterThread.Start(new UpdateParameters
                    {
                        DspDisplayName = FirmwareUpdater.DspDisplayName,
                        HardwareVariant = FirmwareUpdater.HardwareVariant,
                        CurrentVersion = FirmwareUpdater.CurrentVersion,
                        RequiredVersion = FirmwareUpdater.RequiredVersion
                    });

                    // Thread added to a persistent list to prevent GC being trigger until thread completes
                    ThreadManager.Add(updaterThread);
                }
                else
                {
                    // Firmware update currently in progress - ignore request
                    Log.TraceEvent(TraceEventType.Warning, 0,
                        "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// Every exit of RunUpdate ends with a call here that has visible set to false,
            /// whatever the outcome.
            /// </summary>
            private void ShowProgress(bool visible, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            /// <summary>
            /// Runs on the updater thread. The checks before the try block each release the flag
            /// themselves, because they return before the finally block is reached. Once the try
            /// starts, the finally releases the flag once on every path. Progress goes 0, then 50,
            /// then 100 on success or 0 on failure.
            /// </summary>
            private void RunUpdate(object state)
            {
                var qs = state as UpdateParameters;

                if (qs == null)
                {
                    ShowProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref ActionSite.captionID);
                    return;
                }

                var hardwareDisplayName = qs.DspDisplayName + " 020 card";

                if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(
                    qs.HardwareVariant))
                {
                    ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed - invalid hardware revision",
                        0);
                    Interlocked.Decrement(ref ActionSite.captionID);
                    return;
                }

                // Catches a request made after ViewPlugin or after a CleanNetwork that could not
                // read a version, since both leave a version at 0.
                if (qs.CurrentVersion == 0 || qs.RequiredVersion == 0)
                {
                    ShowProgress(false,
                        "Firmware update of " + hardwareDisplayName + " failed - invalid current or required version", 0);
                    Interlocked.Decrement(ref ActionSite.captionID);
                    return;
                }

                List<string[]> usbDevices;
                if (!FirmwareDevices.TryGetValue(qs.HardwareVariant, out usbDevices))
                {
                    ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed - unknown firmware devices",
                        0);
                    Interlocked.Decrement(ref ActionSite.captionID);
                    return;
                }

                string programmerFile;
                if (!ProgrammerFiles.TryGetValue(qs.HardwareVariant, out programmerFile))
                {
                    ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed - unknown programmer file",
                        0);
                    Interlocked.Decrement(ref ActionSite.captionID);
                    return;
                }

                try
                {
                    ShowProgress(true, "Starting firmware update of " + hardwareDisplayName, 0);
                    // FindCable throws CableException when no cable qualifies, so programming is
                    // skipped and the first catch reports it.
                    var deviceId = FindCable(usbDevices);

                    Log.TraceEvent(TraceEventType.Information, 0, "Writing new " + hardwareDisplayName +
                                                                  " firmware: revision=" +
                                                                  qs.HardwareVariant + ", current version=" +
                                                                  qs.CurrentVersion + ", required version=" +
                                                                  qs.RequiredVersion);

                    ShowProgress(true, "Updating " + hardwareDisplayName + " firmware", 50);
                    // DisconnectEditor gets the cable key and the full path of the programmer
                    // file; its boolean result alone picks the finished message or the
                    // programming-error message.
                    if (DeviceDictionary.DisconnectEditor(deviceId, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory,
                        FirmwareFolder, programmerFile)))
                    {
                        Log.TraceEvent(TraceEventType.Information, 0,
                            "Update of " + hardwareDisplayName + " firmware finished.");
                        ShowProgress(false,
                            "Firmware update of " + hardwareDisplayName + " finished (power cycle required)", 100);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0,
                            "Update of " + hardwareDisplayName + " firmware failed.");
                        ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed - programming error",
                            0);
                    }
                }
                catch (CableException ex)
                {
                    // Reached when FindCable cannot read the device list or finds no matching
                    // cable.
                    Log.TraceEvent(TraceEventType.Error, 0,
                        "Update of " + hardwareDisplayName + " firmware failed with: {0}", ex.Message);
                    ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed - cable not found", 0);
                }
                catch (Exception ex)
                {
                    // Any other exception thrown inside the try gets the generic failure message.
                    Log.TraceEvent(TraceEventType.Error, 0,
                        "Update of " + hardwareDisplayName + " firmware failed with: {0}", ex.Message);
                    ShowProgress(false, "Firmware update of " + hardwareDisplayName + " failed", 0);
                }
                finally
                {
                    Interlocked.Decrement(ref ActionSite.captionID);
                }
            }

            /// <summary>
            /// Returns the key of the first cable, in dictionary enumeration order, whose device
            /// list contains every name of at least one set. Example: with sets {X, Y} and {Z, Y},
            /// a cable listing Z and Y fails the first set and matches the second, while a cable
            /// listing only Y matches neither. Throws CableException when the list cannot be read,
            /// is empty or has no match.
            /// </summary>
            private static string FindCable(List<string[]> deviceSets)
            {
                Dictionary<string, List<string>> cables;

                if (!DeviceDictionary.SortStore(out cables))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                foreach (var cable in cables)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "Looking on cable: " + cable.Key);

                    foreach (var usbDevices in deviceSets)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, usbDevices.Aggregate("Looking for devices:",
                            (current, device) => current + " " + device));
                        var cableDevices = cable.Value;
                        // Counts how many names of the set appear on the cable; the set matches
                        // only when that count equals the set's length, so no name may be missing.
                        if (usbDevices.Count(device => cableDevices.Contains(device)) == usbDevices.Length)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, "Found cable: {0}", cable.Key);
                            return cable.Key;
                        }
                    }
                }

                throw new CableException("Could not find cable with the required devices.");
            }

            /// <summary>
            /// Snapshot passed as the Thread.Start argument. RunUpdate treats a null or wrongly
            /// typed argument as a failed update.
            /// </summary>
            private class UpdateParameters
            {
                public string DspDisplayName
                {
                    get;
                    set;
                }

                public ConsoleHardwareConfiguration.DspSoundCardHardwareVariant HardwareVariant
                {
                    get;
                    set;
                }

                public uint CurrentVersion
                {
                    get;
                    set;
                }

                public uint RequiredVersion
                {
                    get;
                    set;
                }
            }
        }
    }
}
