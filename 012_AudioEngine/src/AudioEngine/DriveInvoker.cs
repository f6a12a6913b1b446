/*
 * Drives a switch with an LED that records a request to use the alternative 023 card firmware as a
 * marker file in the config directory. The constructor brings the firmware files in line with that
 * marker. Each press toggles the request, creates or deletes the marker and updates the LED. Files
 * are copied only in RebuildAssembly, and only the constructor calls it, so a changed request
 * takes effect the next time an instance is built. A second marker in the firmware folder records
 * that the alternative set is in place. RebuildAssembly uses it to skip copying when the two
 * markers already agree.
 */
using System;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal sealed class DriveInvoker 
        : AssignerFunction
    {
        private static readonly SeverityTraceSource ToggleFunction = new SeverityTraceSource("ToggleInternal023CardFirmwareFunction", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Only the existence of this request marker matters; its contents are never read.
        /// </summary>
        private static string TreePath => Path.Combine(SystemFilePaths.ConfigFileDir, 
                                                                       "UseAlt023CardInternalFirmware.txt");

        /// <summary>
        /// This marker exists while the alternative firmware files are copied over the active ones.
        /// </summary>
        private static string StubFile 
            => UpdateFileAccess.BuildFilePath("\\Firmware023\\UsingAlt023CardInternalFirmware.txt");
        /// <summary>
        /// This mirrors whether the request marker exists. It is set at construction and after each
        /// toggle whose file operation succeeded.
        /// </summary>
        private bool desiredState;

        public DriveInvoker()
            :
            base("ToggleInternal023CardFirmware",
                 AssignerRegularity.StatusLed,
                 0,
                 0,
                 DisplayAs.LED,
                 null,
                 InputValidity.SwitchInput,
                 OutputValidity.LightLedStatus,
                 DisplayUnits.Off,
                 LedColourType.Red,
                 true)
        {
            // Reads the request marker and shows it on the LED, then brings the firmware files in
            // line with that same marker.
            this.DeployDatabase();
            DriveInvoker.RebuildAssembly();
        }

        private bool GenerateSolution
        {
            get => this.desiredState;
            set
            {
                try
                {
                    // Setting the current value again does nothing: no file access and no LED
                    // update.
                    if (value != this.desiredState)
                    {
                        if (value)
                        {
                            DriveInvoker.ToggleFunction.TraceInformation("User is requesting to use alternative 023 card firmware.");

                            if (!File.Exists(DriveInvoker.TreePath))
                            {
                                // Need file to exist, just need it's existence for UI
                                File.Create(DriveInvoker.TreePath).Dispose();
                            }
                        }
                        else
                        {
                            DriveInvoker.ToggleFunction.TraceInformation("User is cancelling request to use alternative 023 card firmware.");

                            if (File.Exists(DriveInvoker.TreePath))
                            {
                                File.Delete(DriveInvoker.TreePath);
                            }
                        }

                        // This is reached only if the file create or delete did not throw. If it
                        // did throw, the catch below logs it, and the state and LED stay as they
                        // were.
                        this.desiredState = value;

                        this.InsertActivity();
                    }
                }
                catch (Exception e)
                {
                    DriveInvoker.ToggleFunction.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                      "Failed to set to update request with {0}", e);
                }
            }
        }

        private void DeployDatabase()
        {
            this.desiredState = File.Exists(DriveInvoker.TreePath);
            this.InsertActivity();
        }

        /// <summary>
        /// There are four cases. With a request and no stub, the .alt copies go over the active
        /// files and the stub is created. With the stub and no request, the .org copies go back and
        /// the stub is deleted. When the markers agree, nothing happens.
        /// </summary>
        private static void RebuildAssembly()
        {
            try
            {
                if (File.Exists(DriveInvoker.TreePath))
                {
                    if (!File.Exists(DriveInvoker.StubFile))
                    {
                        DriveInvoker.ToggleFunction.TraceInformation("User has requested to use alternative 023 card firmware. Toggling files.");
                        // The ?? turns a null path into an empty string, so one IsNullOrEmpty
                        // check covers both null and empty.
                        var currentFileName = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ?? string.Empty;
                        if (string.IsNullOrEmpty(currentFileName))
                        {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }

                        var currentVersionFileName = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ?? string.Empty;
                        if (string.IsNullOrEmpty(currentVersionFileName))
                        {
                            throw new ArgumentException("Cannot build target version file path.");
                        }

                        // For example, "Firmware023Local.hex" becomes "Firmware023Local.alt", and
                        // the version file "Firmware023Local_version.txt" becomes
                        // "Firmware023Local_version.alt".
                        var alternateFileName = Path.ChangeExtension(currentFileName, ".alt");

                        // Location for altenate version file name
                        var alternateVersionFileName = Path.ChangeExtension(currentVersionFileName, ".alt");

                        File.Copy(alternateFileName, currentFileName, true);
                        File.Copy(alternateVersionFileName, currentVersionFileName, true);

                        // The stub is created only after both copies succeed. If a copy throws,
                        // the stub stays absent and the swap is tried again on the next
                        // construction.
                        File.Create(DriveInvoker.StubFile).Dispose();
                    }
                }
                else
                {
                    if (File.Exists(DriveInvoker.StubFile))
                    {
                        DriveInvoker.ToggleFunction.TraceInformation("User has requested to use original 023 card firmware. Toggling files.");

                        var currentFileName = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local.hex") ?? string.Empty;
                        if (string.IsNullOrEmpty(currentFileName))
                        {
                            throw new ArgumentException("Cannot build target firmware file path.");
                        }

                        var currentVersionFileName = UpdateFileAccess.BuildFilePath("\\Firmware023\\Firmware023Local_version.txt") ?? string.Empty;
                        if (string.IsNullOrEmpty(currentVersionFileName))
                        {
                            throw new ArgumentException("Cannot build target version file path.");
                        }

                        // The same naming rule applies with ".org": for example,
                        // "Firmware023Local.hex" becomes "Firmware023Local.org".
                        var alternateFileName = Path.ChangeExtension(currentFileName, ".org");
                        var alternateVersionFileName = Path.ChangeExtension(currentVersionFileName, ".org");

                        File.Copy(alternateFileName, currentFileName, true);
                        File.Copy(alternateVersionFileName, currentVersionFileName, true);

                        // The stub is removed only after both originals are copied back.
                        File.Delete(DriveInvoker.StubFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing .alt or .org file, is logged here, and the
                // constructor still completes.
                DriveInvoker.ToggleFunction.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to toggle 023 card firmware with {0}", ex);
            }
        }

        private void InsertActivity()
        {
            // The LED is on when the request is set and off otherwise.
            this.SendToDisplays(
                                this.GenerateSolution
                                    ? (ValueEventArgs)LedValueEventArgs.On
                                    : LedValueEventArgs.Off);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only an OnPress switch event toggles the request; releases and non-switch values are
            // ignored.
            if (e is SwitchValueEventArgs svea && svea.SwitchValue == SwitchEventType.OnPress)
            {
                this.GenerateSolution = !this.GenerateSolution;
            }
        }
    }
}
