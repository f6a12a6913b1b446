/*
 * Exports the card firmware and software files from the application folder to the first removable
 * drive when any input arrives, and reports progress to displays as a popup. One instance is
 * created per Blacklight port. The file set depends on whether the product is in the broadcast or
 * the live family; for any other product nothing is copied. Failures are traced and shown as a
 * failed export.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using Options;

namespace AudioEngine
{
    internal class StubEventArgs : AssignerFunction
    {
        #region File Locations

        /// <summary>
        /// Relative folder created under the export root on the drive; the verbatim string keeps
        /// the backslash literal.
        /// </summary>
        private const string FirmwareFilenameFolder = @"Firmware\D151";

        #endregion

        public StubEventArgs(MenuProvider cardModel) :
            base("External151CardFirmwareUpdate", AssignerRegularity.BlacklightPort, AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort,
                cardModel.BlacklightPortIndex), 0, DisplayAs.PushButton, null, InputValidity.ValidOrNull, OutputValidity.ValidOrNull, DisplayUnits.None, LedColourType.Green, true)
        {
        }

        #region Trace and Debug

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External151CardUpdateFunction", SourceLevels.Information);

        #endregion

        /// <summary>
        /// Handles an input event.
        /// </summary>
        /// <param name="e">The event</param>
        protected override void Input(ValueEventArgs e)
        {
            ((TraceSource)StubEventArgs.trace).TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");

            // Marks the popup busy before the drive search, so both the missing-drive path and the
            // try block must clear it with isBusy false.
            StatusChanged(true, "Beginning D151 firmware export", 0);

            // Takes the first removable drive in enumeration order; other removable drives are
            // never tried.
            var removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
            if(removableDrive == null)
            {
                StatusChanged(false, "Could not find a removable drive to export to", 0);
                return;
            }

            try
            {
                // Create the folder if it doesn't exist
                var driveExportPath = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, FirmwareFilenameFolder);
                // Directory.CreateDirectory also creates any missing parent folders, such as the
                // export root.
                if (!Directory.Exists(driveExportPath))
                {
                    Directory.CreateDirectory(driveExportPath);
                }

                // Copy each file over from our folder to the new folder
                string[] files;
                if (Options.Options.IsBroadcastFamily)
                {
                    files = new[]
                    {
                        LineCollection.FirmwareFilename, 
                        LineCollection.RequiredVersionFileNameBuffers,
                        LineCollection.SoftwareNonSrcFilenameBuffer,
                        LineCollection.SoftwareNonSrcFilename,
                        LineCollection.SoftwareSrcFilenameBuffer, 
                        LineCollection.SoftwareSrcFilename, 
                    };
                }
                else if (Options.Options.IsLiveFamily)
                {
                    files = new[]
                    {
                        LineCollection.FirmwareFilename,
                        LineCollection.RequiredVersionFileNameBuffers,
                        LineCollection.SoftwareBliiBridgeFilenameBuffer,
                        LineCollection.SoftwareBliiBridgeFilename,
                        LineCollection.SoftwareXlightBridgeFilenameBuffer,
                        LineCollection.SoftwareXlightBridgeFilename
                    };
                }
                else
                {
                    // Neither family matches, so the loop copies nothing and the export is still
                    // reported as finished.
                    files = new string[0];
                }

                foreach (var file in files)
                {
                    // Sources live under the executable directory in the Firmware151 folder, the
                    // same folder the required version file is read from.
                    var fileLocation = Path.Combine(ProcessUtil.ExecutableDirectory, LineCollection.RequiredVersionFileName, file);
                    var exportLocation = Path.Combine(driveExportPath, file);
                    // File.Copy without overwrite throws if the target exists, so a file from an
                    // earlier export is deleted first.
                    if (File.Exists(exportLocation))
                    {
                        File.Delete(exportLocation);
                    }
                    File.Copy(fileLocation, exportLocation);
                }

                // Progress 100 is sent only after every file in the list has been copied.
                StatusChanged(false, "Firmware export finished", 100);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing source file, stops the remaining copies; files
                // already copied stay on the drive.
                StatusChanged(false, "Firmware export failed", 0);
                ((TraceSource)StubEventArgs.trace).TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
            }
        }

        #region Status
        /// <summary>
        /// Sends one popup update made of the busy flag, the message text and the percentage.
        /// </summary>
        private void StatusChanged(bool isBusy, string message, int progress)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(isBusy, message, progress));
        }
        #endregion
    }
}
