using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Function encapsulating the functionality of exporting the programmer file for Dante Expander boards to a removable drive. The file is looked
    /// up using the hardware variant id.
    /// </summary>
    internal class BrooklynSoftwareUpdateFunction : AssignerFunction
    {
        /// <summary>
        /// Both this constant and the next are "BrooklynSoftware": this one is the folder on the
        /// removable drive, the next is the source folder beside the executable.
        /// </summary>
        private const string ExportDirName = @"BrooklynSoftware";
        private const string BrooklynSoftwareDirFileName = @"BrooklynSoftware";
        #region Private fields

        private readonly string dspDisplayName;
        private string fileToExport;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", System.Diagnostics.SourceLevels.Information);

        // When a specific 020 firmware product image is supported in a MK2 FPGA then
        // we need to add a file that looks it up using the DspSoundCardHardwareVariant.
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary
            <DspSoundCardHardwareVariant, string>
        {
            {DspSoundCardHardwareVariant.Mezz020, "DanteBrooklynSoftware_020_Mezzanine.dnt"},
            {DspSoundCardHardwareVariant.D020X1, "DanteBrooklynSoftware_D020X1.dnt"},
            {DspSoundCardHardwareVariant.D020X3, "DanteBrooklynSoftware_D020X3.dnt"}
        };
        #endregion

        #region Private properties

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        private string FileToExport
        {
            get { return fileToExport; }
            set { fileToExport = value; }
        }

        #endregion

        public BrooklynSoftwareUpdateFunction(string namePrefix, string displayName) :
            base(namePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.PerConsole, 0, 0,
                DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            dspDisplayName = displayName;
        }

        /// <summary>
        /// Sets which file a later export request copies. Any failed lookup clears it, so Input
        /// reports that there is nothing to export.
        /// </summary>
        public void ChangeTemplate(DspSoundCardHardwareVariant variant)
        {
            // Only 020 firmware images will be flashable.   When the other types of 020 cards use the
            // same MK2 backplane variant then the firmware images for those cards will be added.
            if (!DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(variant))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            string file;
            if (!programmerFiles.TryGetValue(variant, out file))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unknown programmer file for hardware variant: " + variant.ToDescription());
                FileToExport = string.Empty;
                return;
            }

            FileToExport = file;
        }

        /// <summary>
        /// Clears the selected file so that requests fail until a variant is set again.
        /// </summary>
        public void IncreaseQueue()
        {
            FileToExport = string.Empty;
        }

        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested Local Dante Expander software export.");

            if (string.IsNullOrEmpty(FileToExport))
            {
                SendProgress(false, "No Local Dante Expander software to export", 0);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not export Local Dante Expander software as FileToExport is missing");
                return;
            }


            // Uses the first ready removable drive that the system lists, and none other.
            DriveInfo removableDrive = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Removable && x.IsReady);
            if (removableDrive == null)
            {
                SendProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            SendProgress(true, "Beginning Local Dante Expander software export", 0);

            try
            {
                string folderOfProductImages = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, ExportDirName);
                if (!Directory.Exists(folderOfProductImages))
                {
                    Directory.CreateDirectory(folderOfProductImages);
                }
                // The Brooklyn software file will always reside in a "BrooklynSoftware" folder as this was packaged within the product publisher installer
                // which all END machines have.
                string product = Path.Combine(ProcessUtil.ExecutableDirectory, BrooklynSoftwareDirFileName, FileToExport);
                string destFile = Path.Combine(folderOfProductImages, FileToExport);
                // Deletes the old copy first, because File.Copy without overwrite throws if the
                // destination exists.
                if (File.Exists(destFile)) File.Delete(destFile);
                File.Copy(product, destFile);

                // The progress popup closes only at 100% or on failure; inProgress is false in
                // both.
                SendProgress(false, "Local Dante Expander software export finished", 100);
            }
            catch (Exception ex)
            {
                SendProgress(false, "Local Dante Expander software export failed", 0);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not export Local Dante Expander software with {0}", ex);
            }
        }     

        private void SendProgress(bool inProgress, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
        }
    }
}
