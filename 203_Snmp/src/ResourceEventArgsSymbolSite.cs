/*
 * Registers a one-shot action that copies a bundled MIB file into an SNMP folder, under the
 * product export directory, on the first removable drive. The file copied depends on the
 * broadcast-family option. A blocking information dialog is shown at the start. It is hidden
 * before either the completion status-bar message or an error dialog appears, so the user never
 * sees both at once. Any exception is traced, the blocking dialog is hidden if it was shown, and
 * an error dialog replaces it.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Lextm.SharpSnmpLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik;

namespace PRIRORA.Snmp
{
    class ResourceEventArgsSymbolSite : EventTriggerSwitchAssignerFunction
    {
        private const string LiveMibFileName = "PRIRORA-Live.mib";
        private const string SystemTMibFileName = "PRIRORA-SystemT.mib";
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SnmpExportMibFile");

        /// <summary>
        /// ExportMibFile is passed to the base class as the handler it runs. The other arguments
        /// are the registration name, the OneShot regularity, two zeros and a pair of labels.
        /// </summary>
        public ResourceEventArgsSymbolSite() : base("Snmp.ExportMibFile", AssignerRegularity.OneShot, 
            0, 0, new[] { "expt", "Export MIB file" }, ExportMibFile)
        {
        }

        private static void ExportMibFile()
        {
            var dlgMgr = Singleton<ModalDialog>.Instance.DialogManager;
            // Guid.Empty means the blocking dialog was never shown, which tells the catch block
            // whether there is a dialog to hide.
            var blockingDlgId = Guid.Empty;
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested export MIB file.");
                blockingDlgId = dlgMgr.ShowDialog(CreateRequest(DialogType.Information, "Beginning export"));

                // Only the first removable drive found is used, and any others are ignored.
                var drive = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Removable);
                if (drive == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
                    dlgMgr.HideDialog(blockingDlgId);
                    dlgMgr.ShowDialog(CreateRequest(DialogType.Error, "No removable drives found"));
                    return;
                }
                var exportRoot = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName);
                var exportDir = Path.Combine(exportRoot, "SNMP");
                // Directory.CreateDirectory also creates missing parent folders such as
                // exportRoot, so only the leaf folder needs checking.
                if (!Directory.Exists(exportDir))
                {
                    Directory.CreateDirectory(exportDir);
                }
                var mibName = Options.Options.IsBroadcastFamily ? SystemTMibFileName : LiveMibFileName;
                var srcFile = Path.Combine(ProcessUtil.ExecutableDirectory, "SNMP", mibName);
                var dstFile = Path.Combine(exportDir, mibName);
                // Any earlier copy is deleted first, because File.Copy without the overwrite flag
                // throws when the destination exists.
                if (File.Exists(dstFile))
                {
                    File.Delete(dstFile);
                }
                // A missing source file throws here and ends in the catch block's error dialog.
                File.Copy(srcFile, dstFile);

                dlgMgr.HideDialog(blockingDlgId);

                StatusBar.SendMessage(new StatusMsgEventArgs("MIB export finished.", MsgAssignerArgs.StatusMessageDuration.Medium));
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to export MIB file with {0}", ex);
                // If ShowDialog itself threw, the id is still empty and there is nothing to hide.
                if (blockingDlgId != Guid.Empty) 
                {
                    dlgMgr.HideDialog(blockingDlgId);
                }
                dlgMgr.ShowDialog(CreateRequest(DialogType.Error, "Failed to export MIB file"));
            }
        }

        /// <summary>
        /// Every dialog from this export shares the "Export MIB" title and the same display scope
        /// and menu components; only the type and message differ.
        /// </summary>
        private static RequestData CreateRequest(DialogType diagType, string message)
        {
            return new RequestData(diagType, "Export MIB", message, NetworkDisplayScope.ThisApp, RequestData.SetupMenuAppComponents());
        }
    }
}
