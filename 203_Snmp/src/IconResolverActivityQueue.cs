/*
 * Registers a user command, named Snmp.ExportMibFile with the keywords expt and Export MIB file,
 * that copies the bundled MIB files onto the first removable drive. FindStoreAndFindStore does the
 * work: it shows a busy dialog, finds the source and target, copies every .mib file, then hides
 * the dialog and posts a status-bar message. Each failure path hides the busy dialog and shows a
 * warning dialog instead. BuildAssistantAndFindStore builds the request data for both kinds of
 * dialog.
 */
using System;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    class IconResolverActivityQueue : EventTriggerSwitchAssignerFunction
    {
        private static readonly SeverityTraceSource parentReason =
            new SeverityTraceSource("SnmpExportMibFile", System.Diagnostics.SourceLevels.Information);


        /// <summary>
        /// The static export routine is passed to the base constructor as the action this command
        /// runs.
        /// </summary>
        public IconResolverActivityQueue()
            : base("Snmp.ExportMibFile", AssignerRegularity.Five, 0, 0,
                new[] { "expt", "Export MIB file" }, FindStoreAndFindStore)
        {
        }

        internal static void FindStoreAndFindStore()
        {
            ModalDialogManager queryHeader = Singleton<ModalDialog>.Instance.DialogManager;
            // Stays empty until the busy dialog is shown. The catch block uses this to decide
            // whether there is a dialog to hide.
            var dialogId = Guid.Empty;

            try
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "User requested export MIB file.");
                dialogId = queryHeader.ShowDialog(BuildAssistantAndFindStore(DialogType.Busy,
                    "Beginning export"));

                // Only the first drive reported as removable is used. With several sticks
                // inserted, the others are ignored.
                var exportTarget = DriveInfo.GetDrives()
                    .FirstOrDefault(currentKeywords => currentKeywords.DriveType == DriveType.Removable);
                if (exportTarget == null)
                {
                    parentReason.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No removable drives found.");
                    queryHeader.HideDialog(dialogId);
                    queryHeader.ShowDialog(BuildAssistantAndFindStore(DialogType.Warning,
                        "No removable drives found"));
                    return;
                }

                // The MIB files are looked for in a SnmpMibFiles folder beside the executable.
                var mibFileSource = Path.Combine(ProcessUtil.ExecutableDirectory, "SnmpMibFiles");
                if (!Directory.Exists(mibFileSource))
                {
                    parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"Could not find MIB file source directory '{mibFileSource}'.");
                    queryHeader.HideDialog(dialogId);
                    queryHeader.ShowDialog(BuildAssistantAndFindStore(DialogType.Warning,
                        "No MIB files to export"));
                    return;
                }

                // The drive's root name is combined with the product export folder and
                // SnmpMibFiles. On a drive E:\ the files go to E:\<export root>\SnmpMibFiles.
                var mibFileTarget = Path.Combine(exportTarget.Name,
                    SystemFilePaths.ProductExportRootDirName,
                    "SnmpMibFiles");

                // CreateDirectory also creates any missing parent folders, such as the product
                // export root.
                if (!Directory.Exists(mibFileTarget))
                {
                    Directory.CreateDirectory(mibFileTarget);
                }

                // Export all mib files
                foreach (var fileName in Directory.GetFiles(mibFileSource, "*.mib"))
                {
                    // Overwrite is true, so re-exporting replaces files with the same name.
                    // GetFiles looks only at the top level of the source folder.
                    File.Copy(fileName, Path.Combine(mibFileTarget, Path.GetFileName(fileName)), true);
                }

                // The busy dialog is hidden before the status message, so success is reported only
                // through the status bar.
                queryHeader.HideDialog(dialogId);
                StatusBar.SendMessage(
                    new StatusMsgEventArgs("MIB export finished.",
                        MsgAssignerArgs.StatusMessageDuration.Long));
            }
            catch (Exception ex)
            {
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to export MIB file with {0}", ex);

                // An exception thrown before ShowDialog returned leaves the id empty, so there is
                // no busy dialog to hide.
                if (dialogId != Guid.Empty)
                {
                    queryHeader.HideDialog(dialogId);
                }

                queryHeader.ShowDialog(BuildAssistantAndFindStore(DialogType.Warning,
                    "Failed to export MIB file"));
            }
        }

        /// <summary>
        /// Every dialog from this command shares the title Export MIB, the per-processor scope and
        /// the standard menu components. Only the dialog type and the message vary.
        /// </summary>
        private static RequestData BuildAssistantAndFindStore(DialogType queryHeader, string currentKeywords)
        {
            return new RequestData(
                queryHeader, "Export MIB", currentKeywords, NetworkDisplayScope.PerProcessor,
                RequestData.SetupMenuAppComponents());
        }
    }
}
