/*
 * Copies the family-specific MIB file from the SNMP folder beside the executable onto the first
 * removable drive, into an SNMP folder under the product export root. ExportMibFile is the action
 * handed to the base switch function. It shows a progress dialog and hides it when the copy ends
 * or fails. It then reports the result as a status bar message on success or as a user prompt on
 * failure. Any exception is logged and turned into the failure prompt.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
namespace PRIRORA.Snmp
{
	internal class ExportMibFileAssignerFunction : EventTriggerSwitchAssignerFunction
	{
		private const string LiveMibFileName = "PRIRORA-Live.mib";
		private const string BroadcastMibFileName = "PRIRORA-SystemT.mib";

		public ExportMibFileAssignerFunction()
			: base("Snmp.ExportMibFile", AssignerRegularity.PerConsole, 0, 0, new []{ "expt", "Export MIB file" }, ExportMibFile)
		{
		}

		private static void ExportMibFile()
		{
			var manager = Singleton<ModalDialog>.Instance.DialogManager;
			// This keeps its initial value until the progress dialog is shown, so the catch hides
			// that dialog only once ShowDialog has returned an id.
			var requestId = Guid.Empty;
			try
			{
				log.TraceEvent(TraceEventType.Information, 0, "User requested export MIB file.");
				requestId = manager.ShowDialog(CreateRequest(DialogType.Progress, "Beginning export"));
				// Only the first drive reported as Removable is used; any other drives are
				// ignored.
				var removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
				if (removableDrive == null)
				{
					log.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
					manager.HideDialog(requestId);
					manager.ShowDialog(CreateRequest(DialogType.UserPrompt, "No removable drives found"));
					return;
				}
				var exportPath = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, "SNMP");
				if (!Directory.Exists(exportPath))
				{
					Directory.CreateDirectory(exportPath);
				}
				var fileName = Options.Options.IsBroadcastFamily ? BroadcastMibFileName : LiveMibFileName;
				var sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, "SNMP", fileName);
				var destinationPath = Path.Combine(exportPath, fileName);
				// File.Copy without an overwrite flag throws if the destination exists, so any
				// earlier export is deleted first.
				if (File.Exists(destinationPath))
				{
					File.Delete(destinationPath);
				}
				File.Copy(sourcePath, destinationPath);
				manager.HideDialog(requestId);
				StatusBar.SendMessage(new StatusMsgEventArgs("MIB export finished.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
			}
			catch (Exception ex)
			{
				log.TraceEvent(TraceEventType.Error, 0, "Failed to export MIB file with {0}", ex);
				if (requestId != Guid.Empty)
				{
					manager.HideDialog(requestId);
				}
				manager.ShowDialog(CreateRequest(DialogType.UserPrompt, "Failed to export MIB file"));
			}
		}

		private static RequestData CreateRequest(DialogType dialogType, string message)
		{
			return new RequestData(dialogType, "Export MIB", message, NetworkDisplayScope.LocalNetworkGroup, RequestData.SetupMenuAppComponents());
		}

		private static readonly SeverityTraceSource log = new SeverityTraceSource("ExportDocumentationAssignerFunction", SourceLevels.Information);
	}
}
