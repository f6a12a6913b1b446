/*
 * When a user input arrives, exports firmware files to the first removable drive and reports
 * progress through popups sent to the displays. Files are copied from the executable's Firmware151
 * folder into the export root plus Firmware\D151 on that drive. Which files are copied depends on
 * the product family. Any exception after a drive is found is caught, shown as a failure and
 * traced, and files copied before the failure stay on the drive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;  // SystemFilePaths, ProcessUtil

namespace AudioEngine
{
    class FileAttribute : AssignerFunction
    {
        /// <summary>
        /// This path is relative to the export root on the drive, not to the executable.
        /// </summary>
        const string FirmwareFolder = @"Firmware\D151";

        /// <summary>
        /// Registration values go straight to the base, and the regularity is tied to the site's
        /// BlacklightPortIndex.
        /// </summary>
        public FileAttribute(AssemblySite site)
            : base("External151CardFirmwareUpdate", AssignerRegularity.none,
                   AssignerRegularityHelper.ToRegular(AssignerRegularity.none,
                                                      site.BlacklightPortIndex),
                   0, DisplayAs.oiBitButtonExport, null,
                   InputValidity.permanent, OutputValidity.permanent,
                   DisplayUnits.none, 0, true)
        { }


        /// <summary>
        /// Traces at Information level and above, so both the request message and export errors are
        /// recorded.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
                                                                                   "External151CardUpdateFunction",
                                                                                   SourceLevels.Information);

        #region AssignerFunction class overloaded methods

        /// <summary>
        /// Export firmware files to a removable drive.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");
            // Progress starts at 0, and each exit path below sends one popup with inProgress
            // false.
            ShowProgress(true, "Beginning D151 firmware export", 0);

            // Find a removable drive
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
            // The first removable drive in GetDrives order is used. With none, the user gets a
            // message and nothing is written.
            if (drive == null)
            {
                ShowProgress(false, "Could not find a removable drive to export to");
                return;
            }

            try
            {
                // Where is the firmware located?
                string targetFolder = Path.Combine(drive.Name, SystemFilePaths.ExportRootDirName, FirmwareFolder);

                // Does this folder exist?  If not, create it.
                if (!Directory.Exists(targetFolder))
                {
                    // CreateDirectory also creates the missing parent folders, including the
                    // export root itself.
                    Directory.CreateDirectory(targetFolder);
                }

                // Copy the required files.
                string[] fileNames;
                // The broadcast family is checked first, so if both family flags are set, the
                // broadcast list wins.
                if (Options.Options.IsBroadcastFamily)
                {
                    fileNames = new [] {"Firmware151.pof", "Firmware151_version.txt",
                                          "DanteSoftware151_SysT_NonSRC.dnt", "DanteSoftware151_SysT_NonSRC_version.txt",
                                          "DanteSoftware151_SysT_SRC.dnt", "DanteSoftware151_SysT_SRC_version.txt"};
                }
                else if (Options.Options.IsLiveFamily)
                {
                    fileNames = new []{"Firmware151.pof", "Firmware151_version.txt",
                                        "DanteSoftware151_Live.dnt", "DanteSoftware151_Live_version.txt",};
                }
                else
                {
                    // With neither family, nothing is copied, yet the export still reports
                    // finished at 100.
                    fileNames = new string[0];
                }

                foreach (string fileName in fileNames)
                {
                    // Files are copied flat, with the same name in source and destination.
                    string source = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware151", fileName);
                    string destination = Path.Combine(targetFolder, fileName);
                    // Delete them first if they exist
                    if (File.Exists(destination))
                    {
                        // File.Copy without overwrite throws when the destination exists, so an
                        // old file is deleted first.
                        File.Delete(destination);
                    }
                    File.Copy(source, destination);
                }

                ShowProgress(false, "Firmware export finished", 100);
            }
            catch (Exception ex)
            {
                // The popup shows only a short failure text, and the full exception goes to the
                // trace.
                ShowProgress(false, "Firmware export failed");
                trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
            }
        }
        #endregion

        #region Utilty methods
        /// <summary>
        /// Every progress update goes through SendToDisplays as a ProgressPopupValueEventArgs.
        /// </summary>
        private void ShowProgress(bool inProgress,
                                  string message = "",
                                  int percent = 0)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
        }
        #endregion
    }
}
