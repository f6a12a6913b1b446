/*
 * Provides two mappings between sync sources and their numeric indices, and an assigner function,
 * driven by a button, that requests alternative 023 card firmware. The function records the
 * request as a file in the config directory. At construction it reads that file to set its LED
 * state, then reconciles the firmware files. When a request is new, it copies the .alt files over
 * the local firmware and version files. When a request was withdrawn, it copies the .org files
 * back. An in-use marker file records which set is installed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
    /// <summary>
    /// Index 9 is unused; both lookups return false for it.
    /// </summary>
    internal static class SyncSourceIndex
    {
        public const int InternalIndex = 0;

        public const int RensaviaIndex = 1;

        public const int ARCoreIndex = 2;

        public const int WordClockIndex = 3;

        public const int SyncIndex = 4;

        public const int BlacklightIndex = 5;

        public const int MegamacIndex = 6;

        public const int SscLicIndex = 7;

        public const int LocalRensaviaIndex = 8;

        public const int AvbPtpIndex = 10;

        /// <summary>
        /// Mirrors SyncSourcesByIndex entry for entry, so a source and its index round-trip; a new
        /// source needs an entry in both maps.
        /// </summary>
        private static readonly Dictionary<SyncSource, int> IndicesBySyncSource = new Dictionary<SyncSource, int> {
            { SyncSource.Internal, 0 },
            { SyncSource.Rensavia, 1 },
            { SyncSource.ARCore, 2 },
            { SyncSource.WordClock, 3 },
            { SyncSource.Sync, 4 },
            { SyncSource.Blacklight, 5 },
            { SyncSource.Megamac, 6 },
            { SyncSource.SscLic, 7 },
            { SyncSource.AvbPtp, 10 },
            { SyncSource.LocalRensavia, 8 }
        };

        private static readonly Dictionary<int, SyncSource> SyncSourcesByIndex = new Dictionary<int, SyncSource> {
            { 0, SyncSource.Internal },
            { 1, SyncSource.Rensavia },
            { 2, SyncSource.ARCore },
            { 3, SyncSource.WordClock },
            { 4, SyncSource.Sync },
            { 5, SyncSource.Blacklight },
            { 6, SyncSource.Megamac },
            { 7, SyncSource.SscLic },
            { 8, SyncSource.LocalRensavia },
            { 10, SyncSource.AvbPtp }
        };

        /// <summary>
        /// Returns false and leaves index at zero for a source with no mapping.
        /// </summary>
        public static bool TryGetIndex(this SyncSource syncSource, out int index)
        {
            return IndicesBySyncSource.TryGetValue(syncSource, out index);
        }

        public static bool TryGetSyncSource(int index, out SyncSource syncSource)
        {
            return SyncSourcesByIndex.TryGetValue(index, out syncSource);
        }
    }

    internal sealed class ToggleInternal023CardFirmwareFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "ToggleInternal023CardFirmwareFunction", SourceLevels.Information);

        /// <summary>
        /// Mirrors whether the request file exists; it is read from disk in InitialiseState and
        /// changed only after the file operation succeeds.
        /// </summary>
        private bool useAlternativeFirmware;

        /// <summary>
        /// The existence of this file is the request; its content is never read.
        /// </summary>
        private static string RequestFilePath => Path.Combine(SystemFilePaths.ConfigFileDir, "UseAlt023CardInternalFirmware.txt");

        /// <summary>
        /// The marker is created once the alternative files are installed and deleted once the
        /// originals are restored.
        /// </summary>
        private static string InUseFilePath => UpdateFileAccess.BuildFilePath("\\Firmware023\\UsingAlt023CardInternalFirmware.txt");

        private bool UseAlternativeFirmware
        {
            get => useAlternativeFirmware;
            set {
                try {
                    // Setting the current value does nothing, so there is no file access and no
                    // display update.
                    if (value != useAlternativeFirmware) {
                        if (value) {
                            Log.TraceInformation("User is requesting to use alternative 023 card firmware.");
                            if (!File.Exists(RequestFilePath)) {
                                File.Create(RequestFilePath).Dispose();
                            }
                        } else {
                            Log.TraceInformation("User is cancelling request to use alternative 023 card firmware.");
                            if (File.Exists(RequestFilePath)) {
                                File.Delete(RequestFilePath);
                            }
                        }
                        // Reached only if the file step did not throw; on an exception the field
                        // and the LEDs keep their old state and the error is logged.
                        useAlternativeFirmware = value;
                        UpdateDisplays();
                    }
                } catch (Exception ex) {
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to set to update request with {0}", ex);
                }
            }
        }

        public ToggleInternal023CardFirmwareFunction() : base("ToggleInternal023CardFirmware", AssignerRegularity.PortIndex, 0, 0,
            DisplayAs.Led, null, InputValidity.Boolean, OutputValidity.Boolean, DisplayUnits.None, LedColourType.Off,
            true)
        {
            // The initial state comes from the request file, not the marker, so a pending request
            // shows the LED on before the files are swapped.
            InitialiseState();
            // Within this class the file swap runs only here, so a press changes only the request
            // file and the firmware files follow at the next construction.
            ToggleFirmwareFiles();
        }

        private static void ToggleFirmwareFiles()
        {
            try {
                if (File.Exists(RequestFilePath)) {
                    // The marker check stops the alternative files from being copied again on
                    // every construction.
                    if (!File.Exists(InUseFilePath)) {
                        Log.TraceInformation(
                            "User has requested to use alternative 023 card firmware. Toggling files.");
                        string text =
                            UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ?? string.Empty;
                        // A null or empty path throws, and the catch below logs it, leaving the
                        // files untouched.
                        if (string.IsNullOrEmpty(text)) {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }
                        string text2 = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ??
                                       string.Empty;
                        if (string.IsNullOrEmpty(text2)) {
                            throw new ArgumentException("Cannot build target version file path.");
                        }
                        // Example: a firmware path ending in Firmware023Local.hex gives
                        // Firmware023Local.alt as the source, and the version file gives
                        // Firmware023Local_version.alt.
                        string text3 = Path.ChangeExtension(text, ".alt");
                        string text4 = Path.ChangeExtension(text2, ".alt");
                        File.Copy(text3, text, true);
                        File.Copy(text4, text2, true);
                        // The marker is written only after both copies succeed, so if a copy fails
                        // the swap is tried again at the next construction.
                        File.Create(InUseFilePath).Dispose();
                    }
                } else if (File.Exists(InUseFilePath)) {
                    Log.TraceInformation("User has requested to use original 023 card firmware. Toggling files.");
                    string text5 =
                        UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ?? string.Empty;
                    if (string.IsNullOrEmpty(text5)) {
                        throw new ArgumentException("Cannot build target firmware file path.");
                    }
                    string text6 = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ??
                                   string.Empty;
                    if (string.IsNullOrEmpty(text6)) {
                        throw new ArgumentException("Cannot build target version file path.");
                    }
                    // Uses the same naming as the alternative branch, with .org sources.
                    string text7 = Path.ChangeExtension(text5, ".org");
                    string text8 = Path.ChangeExtension(text6, ".org");
                    File.Copy(text7, text5, true);
                    File.Copy(text8, text6, true);
                    File.Delete(InUseFilePath);
                }
            } catch (Exception ex) {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to toggle 023 card firmware with {0}",
                    ex);
            }
        }

        private void UpdateDisplays()
        {
            SendToDisplays(UseAlternativeFirmware ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void InitialiseState()
        {
            useAlternativeFirmware = File.Exists(RequestFilePath);
            UpdateDisplays();
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }
            SwitchEventType switchValue = switchValueEventArgs.SwitchValue;
            // Only a press toggles; other switch events and non-switch input are ignored.
            if (switchValue == SwitchEventType.Press)
            {
                UseAlternativeFirmware = !UseAlternativeFirmware;
            }
        }
    }
}
