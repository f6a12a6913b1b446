/*
 * Exposes a switch with an LED that selects alternative firmware for the 023 card, and keeps the
 * choice across restarts as the presence of a request file in the config directory. Toggling the
 * switch only creates or deletes that request file and updates the LED. The firmware files are
 * swapped only in the constructor: ApplyFirmwareSelection compares the request file with a
 * separate active-flag file, then copies either the .alt or the .org copies over the firmware and
 * version files. A new choice therefore takes effect the next time this object is constructed.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace AudioEngine
{
    /// <summary>
    ///   Assigner Function: allows the user to toggle using alternative firmware on the 023 card.
    /// </summary>
    internal sealed class DialogEditor : AssignerFunction
    {
        #region Constructors

        public DialogEditor()
            : base("ToggleInternal023CardFirmware",
                   AssignerRegularity.Switch,
                   0,
                   0,
                   DisplayAs.LED,
                   null,
                   InputValidity.MustBeValid,
                   OutputValidity.MustBeValid,
                   DisplayUnits.Undefined,
                   default(LedColourType),
                   true)
        {
            // Order matters: LoadRequestState first reads the request file into the field and the
            // LED, then ApplyFirmwareSelection brings the firmware files in line with that same
            // file.
            LoadRequestState();
            ApplyFirmwareSelection();
        }

        #endregion

        #region Private Fields

        private static readonly TraceSource log =
            new TraceSource("ToggleInternal023CardFirmwareFunction",
                            SourceLevels.Information);

        /// <summary>
        /// Mirrors whether the request file existed at load, or after the last successful set.
        /// </summary>
        private bool useAltFirmware;

        #endregion

        #region Private Properties

        private static string RequestFilePath
        {
            get
            {
                return Path.Combine(
                    SystemFilePaths.ConfigFileDir, "UseAlt023CardInternalFirmware.txt");
            }
        }

        /// <summary>
        /// The existence of this file records that the .alt files are currently copied into place,
        /// which lets ApplyFirmwareSelection tell whether a swap is still pending.
        /// </summary>
        private static string ActiveFlagFilePath
        {
            get { return UpdateFileAccess.BuildFilePath(@"\Firmware023\UsingAlt023CardInternalFirmware.txt"); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The setter does nothing when the value is unchanged. The field and LED are updated only
        /// after the file operation succeeds, so an exception leaves both as they were and is only
        /// logged.
        /// </summary>
        private bool UseAltFirmware
        {
            get { return useAltFirmware; }
            set
            {
                try
                {
                    if (value != useAltFirmware)
                    {
                        if (value)
                        {
                            log.TraceInformation(
                                "User is requesting to use alternative 023 card firmware.");
                            // File.Create returns an open stream; disposing it at once leaves an
                            // empty file that is not held open.
                            if (!File.Exists(RequestFilePath))
                                File.Create(RequestFilePath).Dispose();
                        }
                        else
                        {
                            log.TraceInformation(
                                "User is cancelling request to use alternative 023 card firmware.");
                            if (File.Exists(RequestFilePath))
                                File.Delete(RequestFilePath);
                        }

                        useAltFirmware = value;
                        UpdateLed();
                    }
                }
                catch (Exception ugh)
                {
                    log.TraceEvent(TraceEventType.Error, 0,
                                   "Failed to set to update request with {0}",
                                   ugh);
                }
            }
        }

        private void LoadRequestState()
        {
            useAltFirmware = File.Exists(RequestFilePath);
            UpdateLed();
        }

        private static void ApplyFirmwareSelection()
        {
            try
            {
                // There are four cases: a request without the flag switches to the alternative
                // files; a request with the flag, or neither file, does nothing; the flag without
                // a request restores the originals.
                if (File.Exists(RequestFilePath))
                {
                    if (!File.Exists(ActiveFlagFilePath))
                    {
                        log.TraceInformation(
                            "User has requested to use alternative 023 card firmware. Toggling files.");
                        // The ?? turns a null path into an empty string so that one IsNullOrEmpty
                        // check covers both cases; the throw lands in the catch below, so nothing
                        // is copied.
                        var firmwarePath =
                            UpdateFileAccess.BuildFilePath(
                                @"\Firmware023\Firmware023Local.hex") ?? string.Empty;
                        if (string.IsNullOrEmpty(firmwarePath))
                            throw new ArgumentException(
                                "Cannot build target firmware file path.");
                        var versionPath =
                            UpdateFileAccess.BuildFilePath(
                                @"\Firmware023\Firmware023Local_version.txt") ?? string.Empty;
                        if (string.IsNullOrEmpty(versionPath))
                            throw new ArgumentException(
                                "Cannot build target version file path.");
                        // For example, Firmware023Local.hex becomes Firmware023Local.alt, and
                        // Firmware023Local_version.txt becomes Firmware023Local_version.alt, in
                        // the same directory.
                        var altFwPath = Path.ChangeExtension(firmwarePath, ".alt");
                        var altVerPath = Path.ChangeExtension(versionPath, ".alt");
                        File.Copy(altFwPath, firmwarePath, true);
                        File.Copy(altVerPath, versionPath, true);
                        // The flag is written only after both copies succeed, so if a copy throws,
                        // the flag stays absent and the swap is tried again at the next
                        // construction.
                        File.Create(ActiveFlagFilePath).Dispose();
                    }
                }
                else
                {
                    if (File.Exists(ActiveFlagFilePath))
                    {
                        log.TraceInformation(
                            "User has requested to use original 023 card firmware. Toggling files.");
                        var firmwarePath =
                            UpdateFileAccess.BuildFilePath(
                                @"\Firmware023\Firmware023Local.hex") ?? string.Empty;
                        if (string.IsNullOrEmpty(firmwarePath))
                            throw new ArgumentException(
                                "Cannot build target firmware file path.");
                        var versionPath =
                            UpdateFileAccess.BuildFilePath(
                                @"\Firmware023\Firmware023Local_version.txt") ?? string.Empty;
                        if (string.IsNullOrEmpty(versionPath))
                            throw new ArgumentException(
                                "Cannot build target version file path.");
                        // In this branch the .org copies beside the targets are the source, which
                        // restores the original files.
                        var altFwPath =
                            Path.ChangeExtension(firmwarePath, ".org");
                        var altVerPath =
                            Path.ChangeExtension(versionPath, ".org");
                        File.Copy(altFwPath, firmwarePath, true);
                        File.Copy(altVerPath, versionPath, true);
                        // Deleting the flag last means a failed restore is retried at the next
                        // construction.
                        File.Delete(ActiveFlagFilePath);
                    }
                }
            }
            catch (Exception ugh)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               "Failed to toggle 023 card firmware with {0}", ugh);
            }
        }

        private void UpdateLed()
        {
            SendToDisplays(UseAltFirmware
                               ? LedValueEventArgs.On
                               : LedValueEventArgs.Off);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///   Input() receives switch toggle events.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Only a Toggle switch event flips the setting; other switch event types and
            // non-switch arguments are ignored.
            if (e is SwitchValueEventArgs vei && (vei.SwitchValue == SwitchEventType.Toggle))
                UseAltFirmware = !UseAltFirmware;
        }

        #endregion
    }
}
