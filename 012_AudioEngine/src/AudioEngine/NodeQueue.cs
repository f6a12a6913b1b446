/*
 * Provides an advanced, exportable display function that copies a Dante expander software file to
 * a removable drive when the user triggers it. ChangeMenuItem picks the file name from the sound
 * card hardware variant, and JoinSolution clears that choice. Input reads the choice, finds a
 * removable drive, and copies the file from a folder beside the executable into the drive's export
 * folder. Each outcome is sent to the displays as a progress popup. An empty choice, no removable
 * drive, or any exception during the copy each ends with a popup that is not in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using ConsoleHardwareConfiguration = PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace AudioEngine
{
    internal class NodeQueue : AssignerFunction
    {
        private const string ExportDirectoryName = "BrooklynSoftware";

        private const string SourceDirectoryName = "BrooklynSoftware";

        private readonly string dspDisplayName;

        private string fileToExport;

        /// <summary>
        /// The function name is the caller's prefix followed by a fixed suffix; dspDisplayName is
        /// used only in trace messages.
        /// </summary>
        public NodeQueue(string namePrefix, string dspDisplayName)
            : base(namePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.Advanced,
                0, 0, DisplayAs.ExportableDisplay, null,
                InputValidity.Information, OutputValidity.NumericExclusiveEither, DisplayUnits.Decibels,
                LedColourType.AudioLevel, true)
        {
            this.dspDisplayName = dspDisplayName;
        }

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("BrooklynSoftwareUpdateFunction",
                System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Only these three variants map to a file, so any other variant that passes the 020 check
        /// still leaves nothing to export.
        /// </summary>
        private static readonly
            Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            ExportFiles
                = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
                {
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ThreeWithDanteMezzanine,
                        "DanteBrooklynSoftware_020_Mezzanine.dnt"
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.OneWithDanteMezzanine,
                        "DanteBrooklynSoftware_D020X1.dnt"
                    },
                    {
                        ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.ThreeWithDante,
                        "DanteBrooklynSoftware_D020X3.dnt"
                    }
                };

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        private string FileToExport
        {
            get { return fileToExport; }
            set { fileToExport = value; }
        }

        /// <summary>
        /// Each failure path logs the variant and sets the file to empty instead of keeping the
        /// earlier choice, so a later Input reports that there is nothing to export.
        /// </summary>
        public void ChangeMenuItem(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant variant)
        {
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(variant))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported 020 card hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            string exportableFilename;
            if (!ExportFiles.TryGetValue(variant, out exportableFilename))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unknown programmer file for hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            FileToExport = exportableFilename;
        }

        /// <summary>
        /// Clearing the choice makes the next Input stop at its empty-file check.
        /// </summary>
        public void JoinSolution()
        {
            FileToExport = string.Empty;
        }

        /// <summary>
        /// The event value is not read: any input starts an export of the file last chosen by
        /// ChangeMenuItem.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "User requested Local Dante Expander software export.");

            if (string.IsNullOrEmpty(FileToExport))
            {
                ShowProgress(false, "No Local Dante Expander software to export", 0);
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not export Local Dante Expander software as FileToExport is missing");
                return;
            }

            // Takes the first removable drive in the order DriveInfo.GetDrives lists them; any
            // others are ignored.
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
            if (drive == null)
            {
                ShowProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            ShowProgress(true, "Beginning Local Dante Expander software export", 0);

            try
            {
                // The target folder is drive root, then ProductExportRootDirName, then
                // BrooklynSoftware, and it is created if it does not exist.
                var destDirectory = Path.Combine(drive.Name,
                    SystemFilePaths.ProductExportRootDirName,
                    ExportDirectoryName);
                if (!Directory.Exists(destDirectory))
                {
                    Directory.CreateDirectory(destDirectory);
                }

                // The source sits in a BrooklynSoftware folder beside the executable and has the
                // same file name as the target.
                var sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, SourceDirectoryName, FileToExport);
                var destPath = Path.Combine(destDirectory, FileToExport);
                // File.Copy without overwrite throws when the target already exists, so any old
                // copy is deleted first.
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

                File.Copy(sourcePath, destPath);
                ShowProgress(false, "Local Dante Expander software export finished", 100);
            }
            catch (Exception ex)
            {
                // Any exception, including a missing source file, ends here: the popup shows 0
                // percent and the exception is logged.
                ShowProgress(false, "Local Dante Expander software export failed", 0);
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not export Local Dante Expander software with {0}", ex);
            }
        }

        /// <summary>
        /// Every status goes out as one ProgressPopupValueEventArgs; isInProgress is true only for
        /// the starting message.
        /// </summary>
        private void ShowProgress(bool isInProgress, string statusMessage, int percentComplete)
        {
            SendToDisplays(
                new ProgressPopupValueEventArgs(isInProgress, statusMessage, percentComplete,
                    null));
        }
    }
}
