/*
 * When its switch turns On, copies a bundled LicenceTexts.zip from the executable's directory onto
 * the first ready removable drive and reports the outcome in a modal user prompt. Off and
 * non-switch input are ignored, and this class never sets an LED. The export runs synchronously
 * inside Input, so the caller waits until the copy finishes or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.ModalDialogLib;

namespace PRIRORA.AudioServer
{
    internal class ExportOpenSourceLicenceZipFunction : AssignerFunction
    {
        /// <summary>
        /// The same file name is used for the source under the executable's LicenceTexts folder and
        /// for the destination, so each export replaces the previous copy on the drive.
        /// </summary>
        private const string LicenceTextsZipFileName = "LicenceTexts.zip";

        public ExportOpenSourceLicenceZipFunction()
            : base("ExportOpenSourceLicenceZip", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null,
                  InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ExportOpenSourceLicenceZipFunction");

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs switchValueEventArgs && switchValueEventArgs.SwitchValue == SwitchEventType.On)
            {
                ExportLicenceTexts();
            }
        }

        private void ExportLicenceTexts()
        {
            try
            {
                // Only a drive that is both Removable and IsReady qualifies. With two such drives
                // inserted, the one that GetDrives lists first is used.
                var drive = DriveInfo.GetDrives().FirstOrDefault((DriveInfo candidate) => candidate.DriveType == DriveType.Removable && candidate.IsReady);
                if (drive == null)
                {
                    Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(DataTransferFunctions.OrderResource(DialogType.UserPrompt, "Licence Texts Export", "No removable drives found"));
                    Log.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
                    return;
                }
                // drive.Name is the drive root, so with a root of E:\ the target becomes E:\, then
                // ProductExportRootDirName, then Licences.
                string exportDirectory = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, "Licences");
                if (!Directory.Exists(exportDirectory))
                {
                    // CreateDirectory also creates any missing parent folders, such as the export
                    // root directory itself.
                    Directory.CreateDirectory(exportDirectory);
                }

                string sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, "LicenceTexts", LicenceTextsZipFileName);
                string destinationPath = Path.Combine(exportDirectory, LicenceTextsZipFileName);
                // File.Copy without the overwrite flag throws if the destination exists, so an
                // older zip is deleted first.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                File.Copy(sourcePath, destinationPath);
                Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(DataTransferFunctions.OrderResource(DialogType.UserPrompt, "Licence Texts Export", "License texts export finished."));
            }
            catch (Exception exception)
            {
                // Any failure shows this same "device not ready" prompt, including a missing
                // source zip, a read-only drive or a drive removed mid-copy. The actual exception
                // goes only to the trace log.
                Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(DataTransferFunctions.OrderResource(DialogType.UserPrompt, "Licence Texts Export", "License texts export failed: device not ready"));
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to export licence texts information with {0}", new object[1] { exception });
            }
        }
    }
}
