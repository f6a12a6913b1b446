/*
 * Exports the expander software file for a DSP's sound card to a removable drive when the user
 * presses its display button. DeleteContext picks the file name for the hardware variant and
 * stores it in FileToExport, UnregisterAspect clears it, and Input reads it on each press. Input
 * copies the file from the BrooklynSoftware folder beside the executable into a BrooklynSoftware
 * folder under the product export root on the first removable drive. Each outcome is reported
 * through a progress popup.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AudioEngine
{
    internal class ViewSite : AssignerFunction
    {
        /// <summary>
        /// The source and export folders share a name but are combined with different roots.
        /// </summary>
        private const string ExportDirName = "BrooklynSoftware";
        private const string SoftwareDirName = "BrooklynSoftware";
        private readonly string dspDisplayName;
        /// <summary>
        /// Null until DeleteContext or UnregisterAspect runs; Input treats null and empty alike as
        /// nothing to export.
        /// </summary>
        private string fileToExport;

        public ViewSite(string namePrefix, string displayName)
            : base(namePrefix + "DspBrooklynSoftwareExport",
                   AssignerRegularity.Private,
                   0,
                   0,
                   DisplayAs.ButtonPushMulticolourLED,
                   null,
                   InputValidity.ValueOrRange,
                   OutputValidity.ReportOnly)
        {
            dspDisplayName = displayName;
        }

        private static readonly SeverityTraceSource SeveritySrc = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> SoftwareFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020Mezzanine, "DanteBrooklynSoftware_020_Mezzanine.dnt"},
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020X1, "DanteBrooklynSoftware_D020X1.dnt"},
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020X3, "DanteBrooklynSoftware_D020X3.dnt"}
        };

        #region Properties

        private string DspDisplayName
        {
            get
            {
                return dspDisplayName;
            }
        }

        private string FileToExport
        {
            get
            {
                return fileToExport;
            }
            set
            {
                fileToExport = value;
            }
        }

        #endregion

        #region Public Methods

        public void DeleteContext(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            // An unsupported variant clears the file, so a later press reports nothing to export
            // instead of copying a file chosen for an earlier variant.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, DspDisplayName + @" unsupported 020 card hardware variant: " + hardwareVariant.ToDescription());
                FileToExport = string.Empty;
                return;
            }
            string softwareFile;
            // A variant that passes the 020 check but has no entry in SoftwareFiles is handled the
            // same way, with its own log message.
            if (!SoftwareFiles.TryGetValue(hardwareVariant, out softwareFile))
            {
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, DspDisplayName + @" unknown programmer file for hardware variant: " + hardwareVariant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            FileToExport = softwareFile;
        }

        public void UnregisterAspect()
        {
            FileToExport = string.Empty;
        }

        #endregion

        #region Protected Methods

        protected override void Input(ValueEventArgs e)
        {
            SeveritySrc.TraceEvent(TraceEventType.Information, 0, @"User requested Local Dante Expander software export.");
            if (string.IsNullOrEmpty(FileToExport))
            {
                ShowProgress(false, @"No Local Dante Expander software to export", 0);
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Could not export Local Dante Expander software as FileToExport is missing");
                return;
            }

            // Only the first removable drive in the enumeration is used; if two are inserted, the
            // other is ignored.
            DriveInfo removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
            if (removableDrive == null)
            {
                ShowProgress(false, @"Could not find a removable drive to export to", 0);
                return;
            }

            // The popup shows 0 percent here and jumps to 100 on success; no progress is reported
            // during the copy.
            ShowProgress(true, @"Beginning Local Dante Expander software export", 0);
            try
            {
                // For a drive named "E:\" this gives E:\<export root>\BrooklynSoftware, with the
                // root name taken from SystemFilePaths.
                string exportDirectory = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, ExportDirName);
                if (!Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }
                string sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, SoftwareDirName, FileToExport);
                string destinationPath = Path.Combine(exportDirectory, FileToExport);
                // File.Copy without the overwrite flag throws if the destination exists, so an
                // earlier export is deleted first.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
                // A missing source file or an I/O error throws here and lands in the catch, which
                // reports the export as failed.
                File.Copy(sourcePath, destinationPath);
                ShowProgress(false, @"Local Dante Expander software export finished", 100);
            }
            catch (Exception ex)
            {
                ShowProgress(false, @"Local Dante Expander software export failed", 0);
                // The whole exception, not just its message, goes to the log, so its type and
                // stack trace are recorded.
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Could not export Local Dante Expander software with {0}", ex);
            }
        }

        #endregion

        #region Private Methods

        private void ShowProgress(bool inProgress, string message, int percentage)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percentage));
        }

        #endregion
    }
}
