/*
 * Switches the local 023 card firmware between an alternative copy and the original copy, using
 * two marker files. Pressing the switch creates or deletes a request marker in the config
 * directory and sets the LED to match. The constructor reads that marker, then ApplyFirmwareChoice
 * compares it with an in-use marker in the firmware folder. When the two disagree, it copies the
 * .alt or .org firmware and version files over the live ones. ApplyFirmwareChoice is private and
 * is called only from the constructor, so a toggle takes effect only when this function is next
 * constructed.
 */
using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
    internal sealed class ToggleInternal023CardFirmwareFunction : AssignerFunction
    {
        #region Static Fields

        static readonly SeverityTraceSource Trace = new SeverityTraceSource("ToggleInternal023CardFirmwareFunction", SourceLevels.Information);

        #endregion

        #region Fields

        /// <summary>
        /// Mirrors whether the request marker file exists. It is loaded from disk and changes only
        /// after the file step succeeds.
        /// </summary>
        bool useAlternativeFirmware;

        #endregion

        #region Ctor

        public ToggleInternal023CardFirmwareFunction()
            : base("ToggleInternal023CardFirmware", AssignerRegularity.Never, 0, 0,
            DisplayAs.OnOff, null, InputValidity.Valid, OutputValidity.Valid,
            DisplayUnits.None, LedColourType.Default, true)
        {
            LoadRequest();
            ApplyFirmwareChoice();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the token file for the user's request.
        /// </summary>
        private static string RequestTokenFile => Path.Combine(SystemFilePaths.ConfigFileDir, "UseAlt023CardInternalFirmware.txt");

        /// <summary>
        /// Gets the temp token file to record the user's choice.
        /// </summary>
        private static string InUseTokenFile => UpdateFileAccess.BuildFilePath(@"\Firmware023\UsingAlt023CardInternalFirmware.txt");

        /// <summary>
        /// The setter does nothing when the value is unchanged. It changes the marker file first
        /// and then updates the field and the LED. If the file step throws, the error is traced and
        /// the field keeps its old value, so the LED still matches the file on disk.
        /// </summary>
        bool UseAlternativeFirmware
        {
            get { return useAlternativeFirmware; }

            set
            {
                try
                {
                    if (value != useAlternativeFirmware)
                    {
                        if (value)
                        {
                            Trace.TraceInformation("User is requesting to use alternative 023 card firmware.");

                            if (!File.Exists(RequestTokenFile))
                            {
                                // File.Create returns an open stream, and disposing it releases
                                // the handle at once. Only the file's existence is ever read, so
                                // it stays empty.
                                File.Create(RequestTokenFile).Dispose();
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("User is cancelling request to use alternative 023 card firmware.");

                            if (File.Exists(RequestTokenFile))
                            {
                                File.Delete(RequestTokenFile);
                            }
                        }

                        useAlternativeFirmware = value;

                        UpdateLed();
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to set to update request with {0}", ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Assigns the field directly rather than through the setter, so loading creates no file,
        /// deletes none and writes no trace.
        /// </summary>
        void LoadRequest()
        {
            useAlternativeFirmware = File.Exists(RequestTokenFile);
            UpdateLed();
        }

        /// <summary>
        /// Swap-over existing firmware files.
        /// </summary>
        static void ApplyFirmwareChoice()
        {
            // There are four cases. A request with no in-use marker swaps in the .alt files. No
            // request with an in-use marker restores the .org files. The other two cases already
            // agree and do nothing. Errors are traced, not thrown.
            try
            {
                if (File.Exists(RequestTokenFile))
                {
                    if (!File.Exists(InUseTokenFile))
                    {
                        Trace.TraceInformation("User has requested to use alternative 023 card firmware. Toggling files.");

                        // The ?? turns a null path into an empty string, so both null and empty
                        // paths reach the throw and then the catch below.
                        string firmwarePath = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local.hex") ?? String.Empty;
                        if (string.IsNullOrEmpty(firmwarePath))
                        {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }

                        string versionPath = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local_version.txt") ?? String.Empty;
                        if (string.IsNullOrEmpty(versionPath))
                        {
                            throw new ArgumentException("Cannot build target version file path.");
                        }

                        // ChangeExtension replaces the last extension only, so
                        // Firmware023Local.hex becomes Firmware023Local.alt and
                        // Firmware023Local_version.txt becomes Firmware023Local_version.alt in the
                        // same folder.
                        string altFirmwarePath = Path.ChangeExtension(firmwarePath, ".alt");
                        string altVersionPath = Path.ChangeExtension(versionPath, ".alt");

                        File.Copy(altFirmwarePath, firmwarePath, true);
                        File.Copy(altVersionPath, versionPath, true);

                        // The in-use marker is written only after both copies succeed. If a copy
                        // fails, the next construction sees no marker and retries the swap.
                        File.Create(InUseTokenFile).Dispose();
                    }
                }
                else
                {
                    if (File.Exists(InUseTokenFile))
                    {
                        Trace.TraceInformation("User has requested to use original 023 card firmware. Toggling files.");

                        string firmware = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local.hex") ?? String.Empty;
                        if (string.IsNullOrEmpty(firmware))
                        {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }

                        string data = UpdateFileAccess.BuildFilePath(@"\Firmware023\Firmware023Local_version.txt") ?? String.Empty;
                        if (string.IsNullOrEmpty(data))
                        {
                            throw new ArgumentException("Cannot build target version file path.");
                        }

                        // Same pattern as the .alt case, restoring from the .org copies next to
                        // the live files.
                        string originalFirmware = Path.ChangeExtension(firmware, ".org");
                        string originalData = Path.ChangeExtension(data, ".org");

                        File.Copy(originalFirmware, firmware, true);
                        File.Copy(originalData, data, true);

                        // Deleted only after both restores succeed, so a failed restore is retried
                        // on the next construction.
                        File.Delete(InUseTokenFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to toggle 023 card firmware with {0}", ex);
            }
        }

        void UpdateLed()
        {
            SendToDisplays(UseAlternativeFirmware ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only Pressed events toggle and other switch events are ignored, so one press flips
            // the setting once.
            if (e is SwitchValueEventArgs value && value.SwitchValue == SwitchEventType.Pressed)
            {
                UseAlternativeFirmware = !UseAlternativeFirmware;
            }
        }
    }
}
