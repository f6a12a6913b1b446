/*
 * Copies a software file, chosen by the DSP sound card hardware variant, from a folder beside the
 * executable onto the first removable drive when the assigner input fires. SetHardwareVariant
 * looks up the file name in a static table and stores it in FileToExport, or empties it if the
 * variant is rejected; ClearHardwareVariant also empties it. Input refuses to run while
 * FileToExport is null or empty, then finds a removable drive, creates the export folder, replaces
 * any earlier copy and reports each outcome to the displays as a progress popup. An export can
 * only succeed after SetHardwareVariant has stored a name.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Folder created on the removable drive beneath the product export root.
        /// </summary>
        private const string ExportDirectoryName = "BrooklynSoftware";
        /// <summary>
        /// Folder beside the executable that holds the source files; it has the same value as
        /// ExportDirectoryName but is used only to build the source path.
        /// </summary>
        private const string SoftwareDirectoryName = "BrooklynSoftware";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Only three variants have a file here, so a variant that passes the 020 check but has no
        /// entry still leaves FileToExport empty.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> ExportFileNames = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X0Mezzanine,
                "DanteBrooklynSoftware_020_Mezzanine.dnt"
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X1,
                "DanteBrooklynSoftware_D020X1.dnt"
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X3,
                "DanteBrooklynSoftware_D020X3.dnt"
            }
        };

        private readonly string dspDisplayName;

        /// <summary>
        /// Stays null until SetHardwareVariant or ClearHardwareVariant runs; Input treats null and
        /// empty alike as nothing to export.
        /// </summary>
        private string fileToExport;

        public BrooklynSoftwareExportFunction(string namePrefix, string dspDisplayName) : base(namePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.Configuration, 0, 0, DisplayAs.Amount, null, InputValidity.Range, OutputValidity.Range, DisplayUnits.unitLess, LedColourType.Default, true)
        {
            this.dspDisplayName = dspDisplayName;
        }

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        private string FileToExport
        {
            get { return fileToExport; }
            set { fileToExport = value; }
        }

        public void SetHardwareVariant(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            // Two checks run in order: the variant must pass the 020 helper and then have an entry
            // in ExportFileNames. Failing either logs an error and empties FileToExport, so a name
            // stored for an earlier variant cannot be exported.
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(
                hardwareVariant))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    DspDisplayName + " unsupported 020 card hardware variant: " +
                    EnumExtensions.ToDescription(hardwareVariant));
                FileToExport = string.Empty;
                return;
            }

            string text;
            if (!ExportFileNames.TryGetValue(hardwareVariant, out text))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    DspDisplayName + " unknown programmer file for hardware variant: " +
                    EnumExtensions.ToDescription(hardwareVariant));
                FileToExport = string.Empty;
                return;
            }

            FileToExport = text;
        }

        public void ClearHardwareVariant()
        {
            FileToExport = string.Empty;
        }

        protected override void Input(ValueEventArgs e)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "User requested Brooklyn software export.");
            if (string.IsNullOrEmpty(FileToExport))
            {
                ShowProgress(false, "No Brooklyn software to export", 0);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Could not export Brooklyn software as FileToExport is missing");
                return;
            }

            // Takes the first removable drive in the order DriveInfo.GetDrives returns them, so
            // with several removable drives attached that order picks the target.
            DriveInfo driveInfo =
                DriveInfo.GetDrives().FirstOrDefault(
                    (DriveInfo drive) => drive.DriveType == DriveType.Removable);

            if (driveInfo == null)
            {
                ShowProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            // Opens the popup with inProgress true; every later ShowProgress call passes false and
            // closes it.
            ShowProgress(true, "Beginning Brooklyn software export", 0);

            try
            {
                // With a drive named "E:\", the target is E:\ plus the export root folder plus
                // ExportDirectoryName.
                string text = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName,
                    ExportDirectoryName);
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }

                string sourceFileName = Path.Combine(ProcessUtil.ExecutableDirectory, SoftwareDirectoryName,
                    FileToExport);
                string text2 = Path.Combine(text, FileToExport);
                // File.Copy without the overwrite flag throws if the target exists, so an earlier
                // copy is deleted first.
                if (File.Exists(text2))
                {
                    File.Delete(text2);
                }

                File.Copy(sourceFileName, text2);
                ShowProgress(false, "Brooklyn software export finished", 100);
            }
            catch (Exception ex)
            {
                // A missing source file, a read-only or removed drive and any other IO error end
                // here, with the popup closed at 0 percent.
                ShowProgress(false, "Brooklyn software export failed", 0);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Could not export Brooklyn software with {0}", ex);
            }
        }

        private void ShowProgress(bool inProgress, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
        }
    }
}
