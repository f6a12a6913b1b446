/*
 * Exports a firmware file for a sound card hardware variant to the first removable drive and
 * reports each stage through progress popup messages. FormatQueue picks the file name from the
 * variant and AttachOutline clears it. Input later copies the chosen file from a folder beside the
 * executable to a folder on the drive. Input exports nothing until FormatQueue has selected a
 * file, and an unsupported variant or a clear leaves the selection empty.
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
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

namespace AudioEngine {
    internal class SelectionSerializer : AssignerFunction {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);

        private const string softwareDirName = "BrooklynSoftware";
        /// <summary>
        /// Used twice: as the source folder under the executable directory and as the target folder
        /// under the drive's export root.
        /// </summary>
        private const string exportDirName = "BrooklynSoftware";

        /// <summary>
        /// Only these three variants have a file; FormatQueue rejects any other variant and leaves
        /// nothing to export.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<DspSoundCardHardwareVariant, string> {
            {DspSoundCardHardwareVariant.Dsp020Mezzanine, "DanteBrooklynSoftware_020_Mezzanine.dnt"},
            {DspSoundCardHardwareVariant.Dsp020X1, "DanteBrooklynSoftware_D020X1.dnt"},
            {DspSoundCardHardwareVariant.Dsp020X3, "DanteBrooklynSoftware_D020X3.dnt"}
        };

        private string DspDisplayName => dspDisplayName;

        private readonly string dspDisplayName;
        private string fileToExport;
        private string FileToExport {
            get => fileToExport;
            set => fileToExport = value;
        }

        /// <summary>
        /// The function name is namePrefix followed by DspBrooklynSoftwareExport, and it displays
        /// as a progress popup.
        /// </summary>
        public SelectionSerializer(string namePrefix, string displayName) : base(namePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.Global, 0, 0, DisplayAs.ProgressPopup, null, InputValidity.RemIn, OutputValidity.RemOut,
            DisplayUnits.NoUnits, LedColourType.Standard, true) {
            dspDisplayName = displayName;
        }

        /// <summary>
        /// Both failure paths clear the selection, so a file chosen for an earlier variant cannot
        /// be exported after an unsupported one is set.
        /// </summary>
        public void FormatQueue(DspSoundCardHardwareVariant variant) {
            if (!variant.Is020HardwareVariant()) {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            if (!programmerFiles.TryGetValue(variant, out string file)) {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unknown programmer file for hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            FileToExport = file;
        }

        public void AttachOutline()
        {
            FileToExport = string.Empty;
        }

        /// <summary>
        /// The event value in e is ignored; any input starts an export of the file last chosen by
        /// FormatQueue.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "User requested Brooklyn software export.");
            if (string.IsNullOrEmpty(FileToExport)) {
                ShowProgress(false, "No Brooklyn software to export", 0);
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Could not export Brooklyn software as FileToExport is missing");
                return;
            }

            // Takes the first removable drive in the order GetDrives lists them; other removable
            // drives are ignored.
            DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(candidate => candidate.DriveType == DriveType.Removable);

            if (drive == null) {
                ShowProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            ShowProgress(true, "Beginning Brooklyn software export", 0);

            try {
                // Example: drive E:\ gives E:\ followed by the product export root folder and then
                // BrooklynSoftware.
                string targetDir = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, exportDirName);

                if (!Directory.Exists(targetDir)) {
                    Directory.CreateDirectory(targetDir);
                }

                string sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, exportDirName, FileToExport);
                string targetPath = Path.Combine(targetDir, FileToExport);

                // File.Copy without overwrite throws when the target exists, so an earlier export
                // is deleted first.
                if (File.Exists(targetPath)) {
                    File.Delete(targetPath);
                }

                File.Copy(sourcePath, targetPath);
                ShowProgress(false, "Brooklyn software export finished", 100);
            } catch (Exception ex) {
                ShowProgress(false, "Brooklyn software export failed", 0);
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Could not export Brooklyn software with {0}", ex);
            }
        }

        /// <summary>
        /// showPopup false is used both for the finished message and for every failure message;
        /// only the start message opens the popup.
        /// </summary>
        private void ShowProgress(bool showPopup, string message, int percentageComplete)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(showPopup, message, percentageComplete));
        }
    }
}
