/*
 * Button function that exports the 151 card firmware files from the executable's firmware
 * directory to the first removable drive. On input it locates the drive, makes sure the export
 * directory exists under the product export root, and copies a file list chosen by product family,
 * replacing files already there. Progress popups report the start, the finished state and each
 * failure. A missing drive ends the export before any file work.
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

namespace AudioEngine
{
   
    internal class External151CardUpdateFunction : AssignerFunction
    {
        private const string ExportDirName = "Firmware\\D151";
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "External151CardUpdateFunction", SourceLevels.Information);
        public External151CardUpdateFunction(External151Card card) :
            base("External151CardFirmwareUpdate", AssignerRegularity.External151, AssignerRegularity.External151.ToRegular(card.BlacklightPortIndex), 0, DisplayAs.Button,
                  null, InputValidity.NonNull, OutputValidity.Always, DisplayUnits.None, LedColourType.None)
        {
        }
        protected override void Input(ValueEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");

            SendProgress(true, "Beginning D151 firmware export", 0);

            // Only the first removable drive the system reports is used, even when several are
            // attached.
            DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(candidate => candidate.DriveType == DriveType.Removable);

            if (drive == null)
            {
                SendProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            try
            {
                string root = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, ExportDirName);
                // CreateDirectory also builds any missing parent directories, so the export root
                // need not exist beforehand.
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                string[] files;
                // Broadcast is checked before live, so a product reporting both exports the
                // broadcast list. Neither family gives an empty list, and the export still reports
                // finished at 100 percent.
                if (Options.Options.IsBroadcastFamily)
                {
                    files = new[] { "Firmware151.pof",
                                    "Firmware151_version.txt",
                                    "DanteSoftware151_SysT_NonSRC.dnt",
                                    "DanteSoftware151_SysT_NonSRC_version.txt",
                                    "DanteSoftware151_SysT_SRC.dnt",
                                    "DanteSoftware151_SysT_SRC_version.txt"};
                }
                else if (Options.Options.IsLiveFamily)
                {
                    files = new[] { "Firmware151.pof",
                                    "Firmware151_version.txt",
                                    "DanteSoftware151_Live_BLIIBridge.dnt",
                                    "DanteSoftware151_Live_BLIIBridge_version.txt",
                                    "DanteSoftware151_Live_XLightBridge.dnt",
                                    "DanteSoftware151_Live_XLightBridge_version.txt"};
                }
                else
                {
                    files = new string[0];
                }

                foreach (string file in files)
                {
                    // Sources come from the Firmware151 directory beside the executable, the same
                    // one StubSet reads the required version from.
                    string source = Path.Combine(ProcessUtil.ExecutableDirectory, StubSet.reasonCount, file);
                    string destination = Path.Combine(root, file);

                    // An existing file is deleted first because File.Copy without the overwrite
                    // flag throws when the destination exists.
                    if (File.Exists(destination))
                    {
                        File.Delete(destination);
                    }

                    File.Copy(source, destination);
                }
                SendProgress(false, "Firmware export finished", 100);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing source file, stops the loop, so files copied
                // earlier stay on the drive.
                SendProgress(false, "Firmware export failed", 0);

                Log.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
            }
        }

        private void SendProgress(bool show, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
        }
    }
}
