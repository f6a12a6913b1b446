/*
 * Exports a software file for the 020 sound card to the first removable drive when the assigned
 * button is pressed. SetHardwareVariant or ClearHardwareVariant first sets the shared file name,
 * taking it from SoftwareFileNames. Input then reads that name, builds the source path beside the
 * executable and the destination path under the drive's export root, and copies the file. Each
 * stage is reported to the displays through SendProgress, which sends a popup message with an
 * in-progress flag and a percentage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class BrooklynSoftwareExportFunction : AssignerFunction
    {
        #region const

        /// <summary>
        /// Names the folder created on the removable drive beneath the product export root;
        /// SourceDirectoryName is the matching folder beside the executable.
        /// </summary>
        private const string ExportDirectoryName = "BrooklynSoftware";
        private const string SourceDirectoryName = "BrooklynSoftware";

        #endregion

        #region members

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Holds a file name for each of three 020 variants. A variant that passes the 020 check
        /// but has no entry here still leaves nothing to export.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> SoftwareFileNames =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
            {
                {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A020Mezzanine, "DanteBrooklynSoftware_020_Mezzanine.dnt"},
                {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A020x1, "DanteBrooklynSoftware_D020X1.dnt"},
                {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.A020x3, "DanteBrooklynSoftware_D020X3.dnt"}
            };

        private readonly string dspDisplayName;

        /// <summary>
        /// Starts null and is set to empty when the variant is unsupported or cleared; Input treats
        /// both null and empty as nothing to export.
        /// </summary>
        private string fileToExport;

        #endregion //members

        #region properties

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        private string FileToExport
        {
            get { return fileToExport; }
            set { fileToExport = value; }
        }

        #endregion //properties

        #region initializers

        #endregion //initializers

        #region public methods

        /// <summary>
        /// The function name is the prefix followed by DspBrooklynSoftwareExport, so prefix Main
        /// gives MainDspBrooklynSoftwareExport; the display name only appears in log messages.
        /// </summary>
        public BrooklynSoftwareExportFunction(string functionNamePrefix, string dspDisplayName)
            : base(
                functionNamePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.Private, 0, 0,
                DisplayAs.ExportStatusProduct, null,
                InputValidity.SsrButton, OutputValidity.ScalingInt, DisplayUnits.UnitsInteger, LedColourType.Standard, true)
        {
            this.dspDisplayName = dspDisplayName;
        }

        public void SetHardwareVariant(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            // Rejects non-020 variants before the lookup and clears any name chosen for an earlier
            // variant, so a stale file is not exported.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported 020 card hardware variant: " + hardwareVariant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            if (!SoftwareFileNames.TryGetValue(hardwareVariant, out var fileName))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unknown programmer file for hardware variant: " + hardwareVariant.ToDescription());
                FileToExport = string.Empty;
                return;
            }
            FileToExport = fileName;
        }

        public void ClearHardwareVariant()
        {
            FileToExport = string.Empty;
        }

        #endregion //public methods

        #region private methods

        /// <summary>
        /// Runs on button input; the value carried in e is not read.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "User requested Local Dante Expander software export.");

            if (string.IsNullOrEmpty(FileToExport))
            {
                SendProgress(false, "No Local Dante Expander software to export", 0);
                Log.TraceEvent(TraceEventType.Error, 0, "Could not export Local Dante Expander software as FileToExport is missing");
                return;
            }

            // Takes the first removable drive in the order GetDrives returns them; any further
            // removable drives are ignored.
            var firstRemovableDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);

            if (firstRemovableDrive == null)
            {
                SendProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            // The popup opens in progress at 0 percent. Every later path closes it with inProgress
            // false, at 100 on success or 0 on failure.
            SendProgress(true, "Beginning Local Dante Expander software export", 0);

            try
            {
                // For a drive named E:\ this gives E:\ then ProductExportRootDirName then
                // BrooklynSoftware; CreateDirectory also creates any missing parent folders.
                var destinationDirectoryPathStart =
                    Path.Combine(firstRemovableDrive.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectoryName);
                if (!Directory.Exists(destinationDirectoryPathStart))
                {
                    Directory.CreateDirectory(destinationDirectoryPathStart);
                }

                var sourceFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, SourceDirectoryName, FileToExport);

                var destinationFilePath = Path.Combine(destinationDirectoryPathStart, FileToExport);

                // File.Copy without the overwrite flag throws when the destination exists, so an
                // older copy is removed first.
                if (File.Exists(destinationFilePath))
                {
                    File.Delete(destinationFilePath);
                }

                File.Copy(sourceFilePath, destinationFilePath);

                SendProgress(false, "Local Dante Expander software export finished", 100);
            }
            catch (Exception ex)
            {
                // Any IO failure ends here, including a missing source file or a drive that cannot
                // be written; the popup closes at 0 and the exception is logged.
                SendProgress(false, "Local Dante Expander software export failed", 0);
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Could not export Local Dante Expander software with {0}", ex);
                return;
            }
        }

        /// <summary>
        /// Wraps the three values in ProgressPopupValueEventArgs and sends them to the displays of
        /// this function.
        /// </summary>
        private void SendProgress(bool inProgress, string message, int percentComplete)
        {
            var arg = new ProgressPopupValueEventArgs(inProgress, message, percentComplete);
            SendToDisplays(arg);
        }

        #endregion //private methods
    }
}
