/*
 * Copies a programmer file chosen for the sound card's hardware variant from a folder beside the
 * executable onto the first removable drive when an input event arrives. DisconnectDisk looks up
 * the file name for the variant and stores it, or clears it when the variant is unsupported or has
 * no entry. SelectFunction also clears it. Input uses the stored name. If no name is set, it
 * reports that there is nothing to export. Otherwise it finds a drive, creates the export folder,
 * replaces any old copy and reports each stage to the displays through SendProgress. An export can
 * only succeed after DisconnectDisk has stored a file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Software;
using PRIRORA.NetworkTypes.Widget.Widget;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class DockingPaneInfo : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);

        private readonly string dspDisplayName;
        /// <summary>
        /// Holds a bare file name, not a path, for both source and destination. It stays null until
        /// DisconnectDisk or SelectFunction runs, and Input treats null and empty alike.
        /// </summary>
        private string fileToExport;

        private const string ExportDirName = "BrooklynSoftware";
        /// <summary>
        /// The source subfolder beside the executable and the export subfolder on the drive have
        /// the same name.
        /// </summary>
        private const string SourceDirName = ExportDirName;

        /// <summary>
        /// Maps each supported 020 variant to its programmer file. A variant that passes the 020
        /// check but has no entry here is logged and leaves nothing to export.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020, "DanteBrooklynSoftware_020_Mezzanine.dnt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X1, "DanteBrooklynSoftware_D020X1.dnt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X3, "DanteBrooklynSoftware_D020X3.dnt" }
        };
        public DockingPaneInfo(string instanceName, string displayName)
            : base(instanceName + "DspBrooklynSoftwareExport", AssignerRegularity.ProgressPopup, 0, 0, DisplayAs.BrooklynSoftwareExport, null, InputValidity.ButtonHold, OutputValidity.Dependent, DisplayUnits.None)
        {
            dspDisplayName = displayName;
        }

        private string DspDisplayName => dspDisplayName;

        private string FileToExport
        {
            get { return fileToExport; }
            set { fileToExport = value; }
        }
        public void DisconnectDisk(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant value)
        {
            // Both failure branches clear the stored name, so a file chosen for an earlier variant
            // cannot be exported after a change to an unsupported one.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(value))
            {
                trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + value.ToDescription());
                FileToExport = string.Empty;
            }
            else
            {
                string programmerFileName;
                if (!programmerFiles.TryGetValue(value, out programmerFileName))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unknown programmer file for hardware variant: " + value.ToDescription());
                    FileToExport = string.Empty;
                }
                else
                {
                    FileToExport = programmerFileName;
                }
            }
        }

        public void SelectFunction()
        {
            // After this, any export input reports that there is nothing to export until
            // DisconnectDisk picks a file again.
            FileToExport = string.Empty;
        }

        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "User requested Local Dante Expander software export.");

            if (string.IsNullOrEmpty(FileToExport))
            {
                SendProgress(false, "No Local Dante Expander software to export", 0);
                trace.TraceEvent(TraceEventType.Error, 0, "Could not export Local Dante Expander software as FileToExport is missing");
            }
            else
            {
                // Only the first removable drive that GetDrives returns is used; any other
                // removable drives are ignored.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
                if (drive == null)
                {
                    SendProgress(false, "Could not find a removable drive to export to", 0);
                }
                else
                {
                    // This opens the popup as in progress at 0%. Every later branch sends
                    // inProgress false, so the popup is closed whether the copy succeeds or fails.
                    SendProgress(true, "Beginning Local Dante Expander software export", 0);
                    try
                    {
                        // drive.Name is the drive root, such as "E:\", so the target is that root,
                        // then the export root folder, then ExportDirName.
                        var directory = Path.Combine(
                            drive.Name,
                            SystemFilePaths.ProductExportRootDirName,
                            ExportDirName);

                        // CreateDirectory also creates the export root folder if that is missing.
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        var sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, SourceDirName, FileToExport);
                        var destFile = Path.Combine(directory, FileToExport);

                        // File.Copy without the overwrite flag throws when the destination exists,
                        // so any earlier copy is deleted first.
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }

                        // A missing source file, or a drive that is removed or full, throws here
                        // and is handled by the catch below.
                        File.Copy(sourceFile, destFile);

                        SendProgress(false, "Local Dante Expander software export finished", 100);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from creating the folder, deleting the old copy or copying
                        // is reported as a failure at 0%, and the full exception is logged.
                        SendProgress(false, "Local Dante Expander software export failed", 0);

                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Could not export Local Dante Expander software with {0}", ex);
                    }
                }
            }
        }

        private void SendProgress(bool inProgress, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
        }
    }
}
