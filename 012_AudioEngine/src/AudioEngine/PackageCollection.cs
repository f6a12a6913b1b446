using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// This is a basic assigner function that allows the user to switch the internal 023 card back and
    /// forth between its original and an alternative firmware image.
    /// </summary>
    internal sealed class PackageCollection : AssignerFunction
    {
        /// <summary>
        /// Request file present means the alternative firmware is requested; the marker file
        /// present means it is already installed. ToggleFirmwareFiles reconciles the two at
        /// start-up.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("ToggleInternal023CardFirmwareFunction", SourceLevels.Information);

        // a file whose existence tells us we are to use the alternative firmware
        private static string RequestFile => Path.Combine(SystemFilePaths.ConfigFileDir, "UseAlt023CardInternalFirmware.txt");

        /// <summary>
        /// Marker created after the alternative files are copied in and deleted after the originals
        /// are restored; its existence records which image is currently installed.
        /// </summary>
        private static string TestXmlFile =>
            UpdateFileAccess.BuildFilePath("\\Firmware023\\UsingAlt023CardInternalFirmware.txt");

        private bool useAlternativeFirmware;

        public PackageCollection()
            : base(
                "ToggleInternal023CardFirmware",
                AssignerRegularity.Unlimited, 0, 0, DisplayAs.Led, null,
                InputValidity.Momentary, OutputValidity.Continuous, DisplayUnits.None, LedColourType.None, true)
        {
            // InitialiseState must set the field directly from the request file; going through the
            // property would write the file and log as if the user had toggled it.
            InitialiseState();
            // Files are switched only here, at construction, so a toggle made while running takes
            // effect at the next start-up.
            ToggleFirmwareFiles();
        }

        /// <summary>
        /// Requests or cancels use of the alternative firmware by creating or deleting the request file.
        /// The files are only toggled at the next start up.
        /// </summary>

        private bool UseAlternativeFirmware
        {
            get => useAlternativeFirmware;
            set
            {
                try
                {
                    // Writing the same value again does nothing, so no file I/O or display update
                    // happens.
                    if (value != useAlternativeFirmware)
                    {
                        if (value)
                        {
                            Log.TraceInformation("User is requesting to use alternative 023 card firmware.");
                            if (!File.Exists(RequestFile))
                                File.Create(RequestFile).Dispose();
                        }
                        else
                        {
                            Log.TraceInformation("User is cancelling request to use alternative 023 card firmware.");
                            if (File.Exists(RequestFile))
                                File.Delete(RequestFile);
                        }

                        // The field and display change only after the file operation succeeds; if
                        // it throws, both keep the old state.
                        useAlternativeFirmware = value;
                        UpdateDisplay();
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to set to update request with {0}", e);
                }
            }
        }

        /// <summary>
        /// Read the current request from the request file and show it on the display
        /// </summary>

        private void InitialiseState()
        {
            useAlternativeFirmware = File.Exists(RequestFile);
            UpdateDisplay();
        }

        /// <summary>
        /// Copy the alternative or the original firmware and version files over the local ones,
        /// if they do not already match the request
        /// </summary>
        private static void ToggleFirmwareFiles()
        {
            try
            {
                // if the request file exists, switch to the alternative firmware unless it is already in use

                if (File.Exists(RequestFile))

                {
                    if (!File.Exists(TestXmlFile))
                    {
                        Log.TraceInformation(
                            "User has requested to use alternative 023 card firmware. Toggling files.");

                        var path = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ??
                                   string.Empty;

                        if (string.IsNullOrEmpty(path))
                        {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }

                        var targetVersionFileName =
                            UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ?? string.Empty;
                        if (string.IsNullOrEmpty(targetVersionFileName))
                        {
                            throw new ArgumentException("Cannot build target version file path.");
                        }

                        // The alternative files sit beside the targets with an .alt extension, for
                        // example Firmware023Local.hex paired with Firmware023Local.alt.
                        var alternativeFirmwareFileName = Path.ChangeExtension(path, ".alt");
                        var alternativeVersionFileName = Path.ChangeExtension(targetVersionFileName, ".alt");

                        // The copies overwrite in place, so the original image must still exist as
                        // the .org file for a later revert.
                        File.Copy(
                            alternativeFirmwareFileName,
                            path,
                            true
                        );

                        File.Copy(
                            alternativeVersionFileName,
                            targetVersionFileName,
                            true
                        );

                        File.Create(TestXmlFile).Dispose();
                    }
                }
                else if (File.Exists(TestXmlFile)) //Alternative firmware not requested - revert to original

                {
                    Log.TraceInformation("User has requested to use original 023 card firmware. Toggling files.");

                    var path = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ?? string.Empty;
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new ArgumentException("Cannot build target firmware file path.");
                    }

                    var targetVersionFileName =
                        UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ?? string.Empty;
                    if (string.IsNullOrEmpty(targetVersionFileName))
                    {
                        throw new ArgumentException("Cannot build target version file path.");
                    }

                    // The revert reads .org files; if they are absent, File.Copy throws and the
                    // marker stays, so the revert is attempted again at the next start-up.
                    var originalFirmwareFileName = Path.ChangeExtension(path, ".org");
                    var originalVersionFileName = Path.ChangeExtension(targetVersionFileName, ".org");

                    File.Copy(
                        originalFirmwareFileName,
                        path,
                        true
                    );

                    File.Copy(
                        originalVersionFileName,
                        targetVersionFileName,
                        true
                    );

                    File.Delete(TestXmlFile);
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to toggle 023 card firmware with {0}", e);
            }
        }

        private void UpdateDisplay()
        {
            SendToDisplays(
                UseAlternativeFirmware ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Override the base Input method from base class AssignerFunction
        /// </summary>
        /// <param name="e">EventArg (value) of type ValueEventArgs</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only a push toggles the request; other switch events such as release are ignored.
            if (e is SwitchValueEventArgs s && s.SwitchValue == SwitchEventType.Pushed)
            {
                UseAlternativeFirmware = !UseAlternativeFirmware;
            }
        }
    }
}
