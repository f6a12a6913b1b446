using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Event that copies D151 card firmware data to a removable drive
    /// </summary>
    internal class ContextSettings : AssignerFunction
    {
        private const string ExportFolder = @"Firmware\D151";

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("External151CardUpdateFunction", true);

        /// <summary>
        /// Initializes a new instance of the ContextSettings class
        /// </summary>
        public ContextSettings(SolutionEditor configFile)
            : base(
                "External151CardFirmwareUpdate",
                AssignerRegularity.Input153FirmwareExport,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.Input153FirmwareExport, configFile.BlacklightPortIndex),
                0,
                DisplayAs.FirmwareUpdateButton)
        {
        }

        /// <summary>
        /// Export firmware
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");

            this.SendProgress(true, "Beginning D151 firmware export", 0);

            // Find the first removable drive we can find
            DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);

            // With no removable drive the export ends here and the progress popup is closed with a
            // message instead of an exception.
            if (drive == null)
            {
                this.SendProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            try
            {
                // Create a destination directory which isn't likely to be going to overlap wiith 
                // anything on the drive
                var driveRootPath = drive.Name;
                // The path nests the drive root, a fixed subfolder and the required version
                // number, so exports for different versions sit side by side instead of
                // overwriting each other.
                var destinationDirectory = Path.Combine(driveRootPath, Utils.PaneTokenStubLoader.CloneServer, ExportFolder, PageToken.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                var fileSet = new[]
                              {
                                  "Firmware151.pof",
                                  "Firmware151Dante.dnt",
                                  "Firmware151Dante_version.txt"
                              };

                // Each file is deleted before copying because File.Copy without overwrite throws
                // when the destination exists; a missing source file throws and ends the loop with
                // some files already copied.
                foreach (var file in fileSet)
                {
                    var sourceFileName = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware151", file);
                    var destinationFileName = Path.Combine(destinationDirectory, file);

                    if (File.Exists(destinationFileName))
                    {
                        File.Delete(destinationFileName);
                    }

                    File.Copy(sourceFileName, destinationFileName);
                }

                this.SendProgress(false, "Firmware export finished", 100);
            }
            catch (Exception ex)
            {
                // Any IO failure, including a missing source file or a read-only drive, lands
                // here; the popup is closed at 0 and the exception goes to the trace.
                this.SendProgress(false, "Firmware export failed", 0);
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
            }
        }

        /// <summary>
        ///     Send request to indicate progress
        /// </summary>
        /// <param name="isExporting">true when the export is starting, false when done</param>
        /// <param name="message">Status message to be displayed</param>
        /// <param name="progress">progress between 0 and 100 inclusive</param>
        private void SendProgress(bool isExporting, string message, int progress)
        {
            // isExporting keeps the display's popup open while true; every exit path of Input
            // sends false so the popup never stays open.
            this.SendToDisplays(new ProgressPopupValueEventArgs(isExporting, message, progress));
        }
    }
}
