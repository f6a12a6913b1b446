using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Assigner to handle interacting with the Snmp.ExportMibFile pin.
    /// </summary>
    internal class ConnectionManagerGroupAttribute : EventTriggerSwitchAssignerFunction
    {
        private const string LiveMibFilename = "PRIRORA-Live.mib";
        private const string SystemTMibFilename = "PRIRORA-SystemT.mib";
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ExportDocumentationAssignerFunction", SourceLevels.Information);

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManagerGroupAttribute"/> class.
        /// </summary>
        public ConnectionManagerGroupAttribute() : base("Snmp.ExportMibFile", AssignerRegularity.WriteAssigner, 0, 0, new[] { "expt", "Export MIB file" }, ExportMibFile)
        {
        }

        /// <summary>
        /// When requested export the MIB file to a USB drive plugged into the console.
        /// </summary>
        private static void ExportMibFile()
        {
            // The dialog id stays empty until the first dialog is shown, so the catch block hides
            // only a dialog that actually appeared.
            ModalDialogManager dialogManager = Singleton<ModalDialog>.Instance.DialogManager;
            Guid dialogShownGuid = Guid.Empty;
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "User requested export MIB file.");

                // Inform the user
                dialogShownGuid = dialogManager.ShowDialog(CreateDialog(DialogType.Ok, "Beginning export"));

                // Find the local drive
                DriveInfo localUsbDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
                if (localUsbDrive == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");

                    dialogManager.HideDialog(dialogShownGuid);
                    dialogManager.ShowDialog(CreateDialog(DialogType.Error, "No removable drives found"));
                    return;
                }

                // Ensure that the SnmpExportPath directory exists
                string localSnmpExportPath = Path.Combine(localUsbDrive.Name, SystemFilePaths.ProductExportRootDirName, "SNMP");
                if (!Directory.Exists(localSnmpExportPath))
                {
                    Directory.CreateDirectory(localSnmpExportPath);
                }

                // Get the filenames for the mib files
                string mibFilename = Options.Options.IsBroadcastFamily
                    ? SystemTMibFilename
                    : LiveMibFilename;

                // Export the mib file
                string snmpFullFilepath = Path.Combine(ProcessUtil.ExecutableDirectory, "SNMP", mibFilename);

                // An existing file of the same name is deleted first, because File.Copy without
                // overwrite throws when the target exists.
                string localSnmpFullExportPath = Path.Combine(localSnmpExportPath, mibFilename);
                if (File.Exists(localSnmpFullExportPath))
                {
                    File.Delete(localSnmpFullExportPath);
                }
                // A missing source file or a full or write-protected drive throws here and ends in
                // the catch, which shows the failure dialog.
                File.Copy(snmpFullFilepath, localSnmpFullExportPath);

                // On success the progress dialog is closed and only a status bar message confirms
                // it, with no second dialog.
                dialogManager.HideDialog(dialogShownGuid);

                StatusBar.SendMessage(new StatusMsgEventArgs("MIB export finished.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
            catch (Exception e)
            {
                // Any failure, drive access included, is logged with the full exception and shown
                // to the user as one generic error.
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to export MIB file with {0}", e);

                // If there was an error during the save, hide the in progress dialog
                if (dialogShownGuid != Guid.Empty)
                {
                    dialogManager.HideDialog(dialogShownGuid);
                }

                dialogManager.ShowDialog(CreateDialog(DialogType.Error, "Failed to export MIB file"));
            }
        }

        /// <summary>
        /// Creates a dialog for the export.
        /// </summary>
        /// <param name="dialogType"> The dialog type.</param>
        /// <param name="message"> The dialog message.</param>
        /// <returns>The dialog to show to the user.</returns>
        private static RequestData CreateDialog(DialogType dialogType, string message)
        {
            RequestData dialog = new RequestData(dialogType, "Export MIB", message, NetworkDisplayScope.Console, RequestData.SetupMenuAppComponents());

            return dialog;
        }
    }
}
