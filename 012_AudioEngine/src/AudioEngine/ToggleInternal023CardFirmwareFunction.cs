/*
 * Provides a switch-and-LED assigner control that chooses between the alternative and original
 * internal 023 card firmware. Pressing the select button only creates or deletes a request file in
 * the config directory and updates the LED. The actual swap happens in the constructor. After
 * reading the request state, ToggleFirmwareFiles compares the request file with a flag file beside
 * the firmware. It then copies either the .alt or the .org files over the active hex and version
 * files and creates or deletes the flag. A change therefore takes effect the next time this
 * function is constructed.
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
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ToggleInternal023CardFirmwareFunction", SourceLevels.Information);

        private static string RequestFilePath =>
            Path.Combine(SystemFilePaths.ConfigFileDir, "UseAlt023CardInternalFirmware.txt");

        /// <summary>
        /// Present only while the .alt files are copied in. Together with the request file, it
        /// decides which direction to copy, if any.
        /// </summary>
        private static string ActiveFlagFilePath =>
            UpdateFileAccess.BuildFilePath("\\Firmware023\\UsingAlt023CardInternalFirmware.txt");

        /// <summary>
        /// Mirrors whether the request file exists. It is loaded in the constructor and changed
        /// only after the file operation succeeds.
        /// </summary>
        private bool useAlternativeFirmware;

        public ToggleInternal023CardFirmwareFunction()
            : base("ToggleInternal023CardFirmware",
                AssignerRegularity.single,
                0,
                0,
                DisplayAs.led,
                null,
                InputValidity.switchOnly,
                OutputValidity.ledOnly,
                DisplayUnits.onOff,
                LedColourType.standard,
                true)
        {
            // Loading first makes the LED show the stored request. The swap reads the request file
            // itself, not this field.
            LoadRequestState();
            ToggleFirmwareFiles();
        }

        private bool UseAlternativeFirmware
        {
            get { return useAlternativeFirmware; }
            set
            {
                try
                {
                    // Setting an equal value does no file work and no display update. A file error
                    // leaves the field and the LED unchanged, because the assignment comes after
                    // the file call.
                    if (value != useAlternativeFirmware)
                    {
                        if (value)
                        {
                            Trace.TraceInformation(
                                "User is requesting to use alternative 023 card firmware.");
                            if (!File.Exists(RequestFilePath))
                                File.Create(RequestFilePath).Dispose();
                        }
                        else
                        {
                            Trace.TraceInformation(
                                "User is cancelling request to use alternative 023 card firmware.");
                            if (File.Exists(RequestFilePath))
                                File.Delete(RequestFilePath);
                        }

                        useAlternativeFirmware = value;
                        UpdateDisplays();
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Failed to set to update request with {0}",
                        exception);
                }
            }
        }

        private void LoadRequestState()
        {
            useAlternativeFirmware = File.Exists(RequestFilePath);
            UpdateDisplays();
        }

        private static void ToggleFirmwareFiles()
        {
            try
            {
                // There are four cases. Request and flag both present, or both absent, mean
                // nothing is copied. A request without a flag copies the .alt files in, and a flag
                // without a request copies the .org files back.
                if (File.Exists(RequestFilePath))
                {
                    if (!File.Exists(ActiveFlagFilePath))
                    {
                        // We want to use an alternative firmware file
                        Trace.TraceInformation(
                            "User has requested to use alternative 023 card firmware. Toggling files.");

                        // Copy the alternative files (Firmware023Local.alt and Firmware023Local_version.alt) to the
                        // appliation folder (Firmware023Local.hex and Firmware023Local_version.txt)

                        // Get the file firmware file name
                        string firmwareFile = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ??
                                           string.Empty;
                        // A null path becomes empty and throws here. The outer catch logs it, so
                        // no file is copied.
                        if (string.IsNullOrEmpty(firmwareFile))
                            throw new ArgumentException("Cannot build target firmware file path.");

                        // Get the local firmware version file name
                        string versionFile =
                            UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ??
                            string.Empty;
                        if (string.IsNullOrEmpty(versionFile))
                            throw new ArgumentException("Cannot build target version file path.");

                        // ChangeExtension keeps the folder and stem, so Firmware023Local.hex
                        // becomes Firmware023Local.alt and Firmware023Local_version.txt becomes
                        // Firmware023Local_version.alt.
                        string useAlternativeFirmwareFile = Path.ChangeExtension(firmwareFile, ".alt");
                        string useAlternativeFirmwareVersionFile = Path.ChangeExtension(versionFile, ".alt");

                        // Overwrites the active files. The version file is the same path the
                        // required-versions catalogue reads for Card023Local.
                        File.Copy(useAlternativeFirmwareFile, firmwareFile, true);
                        File.Copy(useAlternativeFirmwareVersionFile, versionFile, true);

                        // The flag is created only after both copies succeed. If a copy fails, the
                        // flag stays absent and the swap is tried again on the next construction.
                        File.Create(
                            ActiveFlagFilePath).Dispose(); // create flag file to indicate our modified firmware is active
                    }
                }
                else if (File.Exists(ActiveFlagFilePath))
                {
                    // Needs to use the original firmware
                    Trace.TraceInformation(
                        "User has requested to use original 023 card firmware. Toggling files.");

                    // Get the current (alternative) firmware file names
                    string firmwareFile = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ??
                                       string.Empty;
                    if (string.IsNullOrEmpty(firmwareFile))
                        throw new ArgumentException("Cannot build target firmware file path.");

                    // Get the local firmware version file name
                    string versionFile =
                        UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ?? string.Empty;
                    if (string.IsNullOrEmpty(versionFile))
                        throw new ArgumentException("Cannot build target version file path.");

                    // Use the original firmware
                    string useOriginalFirmwareFile = Path.ChangeExtension(firmwareFile, ".org");
                    string useOriginalFirmwareVersionFile = Path.ChangeExtension(versionFile, ".org");

                    File.Copy(useOriginalFirmwareFile, firmwareFile, true);
                    File.Copy(useOriginalFirmwareVersionFile, versionFile, true);

                    // Deleting the flag marks the original files as active, so later constructions
                    // copy nothing until the request file exists again.
                    File.Delete(ActiveFlagFilePath);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged rather than rethrown, so a failed swap does not stop the
                // constructor.
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to toggle 023 card firmware with {0}",
                    exception);
            }
        }

        private void UpdateDisplays()
        {
            SendToDisplays(UseAlternativeFirmware ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            // Only the SELECT_B1 switch event flips the request. Other switch values and
            // non-switch inputs are ignored.
            if (switchArgs != null && switchArgs.SwitchValue == SwitchEventType.btnSELECT_B1)
                UseAlternativeFirmware = !UseAlternativeFirmware;
        }
    }
}
