/*
 * Tracks the firmware state of an 020-family DSP sound card and lets the user reflash it through a
 * USB Blaster cable. The IncreaseProject and ListMemory overrides update the variant and versions
 * and push one status row through the nested VersionDataFunction; the required version comes from
 * a per-variant text file beside the executable. A press on FirmwareUpdateFunction takes a shared
 * token, copies the current state into an UpdateRequest and runs the programming on a background
 * thread. That thread picks a cable whose device list matches the variant's filters and hands the
 * variant's programmer file to the driver, and each return path of RunUpdate releases the token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class Dsp020SoundCardFirmwareUpdater : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Trace source for this updater, logging at Verbose level.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);
        private const string FirmwareDirectoryName = "MadiMaxFirmware";
        /// <summary>
        /// Programmer file per variant, looked up under FirmwareDirectoryName; D020X1 and D020X3
        /// share one file, and a variant missing here makes RunUpdate stop with "unknown programmer
        /// file".
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> ProgrammerFileNames = new Dictionary<DspSoundCardHardwareVariant, string>
        {
            {DspSoundCardHardwareVariant.Mezz020, "MADIMax.cdf"},
            {DspSoundCardHardwareVariant.D020X1, "MADIMax_5CGXFC9E7F31C8N.cdf"},
            {DspSoundCardHardwareVariant.D020X3, "MADIMax_5CGXFC9E7F31C8N.cdf"},
        };
        /// <summary>
        /// Version text file per variant; ReadRequiredVersion returns 0 for any variant absent
        /// here, which IncreaseProject then shows as a missing update file.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> VersionFileNames = new Dictionary<DspSoundCardHardwareVariant, string>
        {
            { DspSoundCardHardwareVariant.Mezz020, "MADIMax_version.txt" },
            { DspSoundCardHardwareVariant.D020X1, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
            { DspSoundCardHardwareVariant.D020X3, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
        };
        /// <summary>
        /// For each variant, a list of alternative device sets; FindCable accepts a cable when
        /// every string of any one set appears in its device list, so Mezz020 matches a cable
        /// listing either "EP4CGX75" or "EP4CGX50" together with "5M1270Z/EPM1270".
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, List<string[]>> RequiredDevices = new Dictionary<DspSoundCardHardwareVariant, List<string[]>>
        {
            { DspSoundCardHardwareVariant.Mezz020, new List<string[]>
                {
                    new [] { "EP4CGX75", "5M1270Z/EPM1270" },
                    new [] { "EP4CGX50", "5M1270Z/EPM1270" },
                }
            },
            { DspSoundCardHardwareVariant.D020X1, new List<string[]>
                {
                    new [] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" },
                }
            },
            { DspSoundCardHardwareVariant.D020X3, new List<string[]>
                {
                    new [] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" },
                }
            }
        };

        /// <summary>
        /// Version read from the file for the current variant, 0 meaning none known; copied into
        /// each UpdateRequest when the user presses the update button.
        /// </summary>
        private uint requiredVersion;
        private readonly VersionDataFunction versionData;
        private readonly FirmwareUpdateFunction firmwareUpdate;
        private readonly string dspDisplayName;

        /// <summary>
        /// Starts in the disconnected state: Mezz020 with both versions 0 and the display row
        /// saying "Not connected" with the update button disabled.
        /// </summary>
        public Dsp020SoundCardFirmwareUpdater(string namePrefix, string displayName)
        {
            dspDisplayName = displayName;
            HardwareVariant = DspSoundCardHardwareVariant.Mezz020;
            CurrentVersion = 0u;
            RequiredVersion = 0u;

            // ShowVersion labels its row with DspDisplayName and HardwareVariant from this object,
            // so both must be set above before the first call.
            versionData = new VersionDataFunction(namePrefix, this);
            versionData.ShowVersion(string.Empty, string.Empty, "Error: Not connected", false);

            firmwareUpdate = new FirmwareUpdateFunction(namePrefix, this);
        }

        private uint RequiredVersion
        {
            get => requiredVersion;
            set => requiredVersion = value;
        }

        private string DspDisplayName => dspDisplayName;

        /// <summary>
        /// Records the variant and version the card reports, then picks one status row: unsupported
        /// variant, missing version file, a current version of 0 or 1, up to date, or update
        /// available; only the last enables the button. Example: current 12 and required 14 show
        /// "12" and "14" with the button enabled, while current 14 shows "Up to date".
        /// </summary>
        internal override void IncreaseProject(DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;
            // Cleared first so a value from an earlier variant never survives; when the variant
            // check below fails, RequiredVersion stays 0 and a later update press is refused in
            // RunUpdate.
            RequiredVersion = 0u;

            if (!DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());

                versionData.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            // Read again on every call because the file name depends on the variant just recorded.
            RequiredVersion = ReadRequiredVersion();
            if (RequiredVersion == 0u)
            {

                versionData.ShowVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Both 0 and 1 are treated as no valid current version.
            if (CurrentVersion == 0u
            ||  CurrentVersion == 1u)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " 020 card firmware current version is missing: " + CurrentVersion);

                versionData.ShowVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            string currentVersionText = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string requiredVersionText = RequiredVersion.ToString(CultureInfo.InvariantCulture);
            if (CurrentVersion == RequiredVersion)
            {
                versionData.ShowVersion(currentVersionText, requiredVersionText, "Up to date", false);
            }
            else
            {
                versionData.ShowVersion(currentVersionText, requiredVersionText, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Returns to the same state as the constructor, so an update press after this snapshots
        /// zero versions and RunUpdate refuses it.
        /// </summary>
        internal override void ListMemory()
        {
            HardwareVariant = DspSoundCardHardwareVariant.Mezz020;
            CurrentVersion = 0u;
            RequiredVersion = 0u;

            versionData.ShowVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Parses the second line of the variant's version file as a uint, skipping the first line
        /// as a header; for example a file whose lines are "Version" and "42" yields 42. Returns 0
        /// when AccessUpdateFiles is false, the variant has no file, the file has fewer than two
        /// lines, or opening or parsing throws, in which case the error is traced.
        /// </summary>
        private uint ReadRequiredVersion()
        {
            if (PRIRORA.UtilsLib.ProcessUtil.AccessUpdateFiles)
            {
                string fileName;
                if (!VersionFileNames.TryGetValue(HardwareVariant, out fileName))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
                    return 0u;
                }
                string path = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, fileName);

                try
                {
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        streamReader.ReadLine(); //expect header

                        if (streamReader.ReadLine() is string dataLine)
                        {
                            // Text that is not an unsigned number, such as an empty line or "-3",
                            // throws here and the catch below turns it into 0.
                            return uint.Parse(dataLine);
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", path, e.Message);
                }
            }

            return 0u;
        }

        /// <summary>
        /// Output-only display function, marked input-invalid, that shows one version row for this
        /// card.
        /// </summary>
        private sealed class VersionDataFunction : AssignerFunction
        {
            private readonly Dsp020SoundCardFirmwareUpdater firmwareUpdater;

            public VersionDataFunction(string namePrefix, Dsp020SoundCardFirmwareUpdater updater)
                : base(namePrefix + "Dsp020CardVersionData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                firmwareUpdater = updater;
            }

            private Dsp020SoundCardFirmwareUpdater FirmwareUpdater => firmwareUpdater;

            /// <summary>
            /// Wraps a single VersionData row, labelled with the display name and variant
            /// description, into a version list and sends it to the displays; error states pass
            /// empty strings for both versions.
            /// </summary>
            public void ShowVersion(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                VersionListValueEventArgs versionListValueEventArgs = new VersionListValueEventArgs
                    (
                    new VersionData[]
                    {
                        new VersionData
                        (
                            FirmwareUpdater.DspDisplayName + " " + FirmwareUpdater.HardwareVariant.ToDescription() + " Card",
                            currentVersion,
                            requiredVersion,
                            status,
                            updateEnabled,
                            "Update",
                            0,
                            0,
                            0,
                            null
                        )
                    }
                    );

                this.SendToDisplays(versionListValueEventArgs);
            }

            /// <summary>
            /// Presses are ignored; this function only sends values out.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Button function: a press starts the update thread, and that thread reports its progress
        /// popups through this same function.
        /// </summary>
        private sealed class FirmwareUpdateFunction : AssignerFunction
        {
            private readonly Dsp020SoundCardFirmwareUpdater firmwareUpdater;

            public FirmwareUpdateFunction(string namePrefix, Dsp020SoundCardFirmwareUpdater updater)
                : base(namePrefix + "Dsp020CardFirmwareUpdate", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                firmwareUpdater = updater;
            }

            private Dsp020SoundCardFirmwareUpdater FirmwareUpdater => firmwareUpdater;

            /// <summary>
            /// Handles a user press. The state is copied on this thread, so later IncreaseProject
            /// or ListMemory calls cannot change a running update; when the token is already held
            /// the press is only traced.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "User requested {0} {1} card firmware update.",
                    FirmwareUpdater.DspDisplayName, FirmwareUpdater.HardwareVariant.ToDescription());

                // The shared token allows only one firmware update at a time across all updaters.
                // It is set to 1 here and released when RunUpdate ends. If Start throws,
                // the token is never released.
                if (Interlocked.CompareExchange(ref AddinSerializer.nameToken, 1, 0) == 0)
                {
                    Thread thread = new Thread(RunUpdate)
                    {
                        IsBackground = true,
                        Name = "Internal " + FirmwareUpdater.DspDisplayName + " 020 Card Firmware Update",
                    };

                    thread.Start(new UpdateRequest
                    {
                        DspDisplayName = FirmwareUpdater.DspDisplayName,
                        HardwareVariant = FirmwareUpdater.HardwareVariant,
                        CurrentVersion = FirmwareUpdater.CurrentVersion,
                        RequiredVersion = FirmwareUpdater.RequiredVersion,
                    });
                    // The thread is registered with ThreadManager only after Start has been
                    // called.
                    ThreadManager.Add(thread);
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                }
            }

            /// <summary>
            /// Sends a progress popup to the displays; every run of RunUpdate ends with a call
            /// passing false, carrying either the success text or the failure reason.
            /// </summary>
            private void ShowProgress(bool inProgress, string message, int percent)
            {
                this.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent, null));
            }

            /// <summary>
            /// Runs on the background thread. Checks the snapshot in order (its type, an 020
            /// variant, non-zero versions, known device filters, a known programmer file); each
            /// failed check shows a reason and releases the token before returning. Then it finds
            /// the cable and programs it, with the percentage stepping 0, 50, 100 rather than
            /// following the driver.
            /// </summary>
            private void RunUpdate(object state)
            {
                ThreadManager.Add((string)null);

                if (!(state is UpdateRequest updateRequest))
                {
                    ShowProgress(false, "Firmware update failed", 0);
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                    return;
                }

                string dspDisplayName = updateRequest.DspDisplayName + " 020 card";

                if (!DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(updateRequest.HardwareVariant))
                {
                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - invalid hardware revision", 0);
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                    return;
                }

                // Rejects snapshots taken after ListMemory or after an IncreaseProject call that
                // stopped early, both of which leave a version at 0.
                if (updateRequest.CurrentVersion == 0u
                ||  updateRequest.RequiredVersion == 0u)
                {
                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - invalid current or required version", 0);
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                    return;
                }

                if (!RequiredDevices.TryGetValue(updateRequest.HardwareVariant, out List<string[]> cableFilter))
                {
                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - unknown firmware devices", 0);
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                    return;
                }

                if (!ProgrammerFileNames.TryGetValue(updateRequest.HardwareVariant, out string programmerFile))
                {
                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - unknown programmer file", 0);
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                    return;
                }

                try
                {
                    ShowProgress(true, "Starting firmware update of " + dspDisplayName, 0);

                    // Throws CableException when no cable matches, which lands in the
                    // cable-not-found catch instead of the generic failure.
                    string cable = FindCable(cableFilter);

                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "Writing new " + dspDisplayName + " firmware: revision=" + updateRequest.HardwareVariant.ToString() +
                        ", current version=" + updateRequest.CurrentVersion.ToString() + ", required version=" + updateRequest.RequiredVersion.ToString());

                    ShowProgress(true, "Updating " + dspDisplayName + " firmware", 50);

                    // The driver gets the cable key and the full programmer file path; a false
                    // result is reported as a programming error without any exception.
                    if (UsbBlasterDriver.SortVector(cable, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, programmerFile)))
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0,
                            "Update of " + dspDisplayName + " firmware finished.");

                        ShowProgress(false, "Firmware update of " + dspDisplayName + " finished (power cycle required)", 100);
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0,
                            "Update of " + dspDisplayName + " firmware failed.");

                        ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - programming error", 0);
                    }
                }
                catch (CableException cableException)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Update of " + dspDisplayName + " firmware failed with: {0}", cableException.Message);

                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed - cable not found", 0);
                }
                catch (Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Update of " + dspDisplayName + " firmware failed with: {0}", exception.Message);

                    ShowProgress(false, "Firmware update of " + dspDisplayName + " failed", 0);
                }
                finally
                {
                    // Releases the token for every path that reached the try, including exceptions
                    // caught above.
                    Interlocked.Decrement(ref AddinSerializer.nameToken);
                }
            }

            /// <summary>
            /// Asks the driver for every cable with its device list and returns the key of the
            /// first cable, in dictionary enumeration order, that holds all devices of any one
            /// filter. Example: a filter of "A" and "B" matches a cable listing "A", "B" and "C"
            /// but not one listing only "A". Throws CableException when the list cannot be read or
            /// nothing matches.
            /// </summary>
            private static string FindCable(List<string[]> deviceFilters)
            {
                if (!UsbBlasterDriver.CleanAspect(out Dictionary<string, List<string>> pairs))
                {
                    throw new CableException("Could not read USB Blaster info.");
                }

                foreach (KeyValuePair<string, List<string>> cable in pairs)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "Looking on cable: " + cable.Key);

                    foreach (string[] deviceFilter in deviceFilters)
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0,
                            deviceFilter.Aggregate("Looking for devices:", (string text, string device) => text + " " + device));

                        // The count equals the length only when every filter entry is present;
                        // List.Contains compares whole strings exactly, and an empty filter would
                        // match any cable.
                        if (deviceFilter.Count ( (string device) => cable.Value.Contains(device) ) == deviceFilter.Length )
                        {
                            Tracer.TraceEvent(TraceEventType.Information, 0,
                                "Found cable: {0}", cable.Key);
                            return cable.Key;
                        }
                    }
                }

                throw new CableException("Could not find cable with the required devices.");
            }

            /// <summary>
            /// Plain data object handed to the thread as its start argument.
            /// </summary>
            private class UpdateRequest
            {
                private string dspDisplayName;
                private DspSoundCardHardwareVariant hardwareVariant;
                private uint currentVersion;
                private uint requiredVersion;

                public string DspDisplayName { get => dspDisplayName; set => dspDisplayName = value; }
                public DspSoundCardHardwareVariant HardwareVariant { get => hardwareVariant; set => hardwareVariant = value; }
                public uint CurrentVersion { get => currentVersion; set => currentVersion = value; }
                public uint RequiredVersion { get => requiredVersion; set => requiredVersion = value; }
            }
        }
    }
}
