/*
 * Reports data-backup progress through the shared modal dialog manager. Every dialog it creates is
 * titled "Data Backup" and is shown to the local network group. A progress dialog's Guid is
 * returned as an opaque handle, which later update and hide calls cast back.
 */
using System;
using PRIRORA.ModalDialogLib;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.Backup;

namespace PRIRORA.AudioServer
{
	public class DataTransferProgressReporter : IReportsDataTransferProgress
	{
		#region -- IReportsDataTransferProgress interface --

		public object ObtainProgressReporter(string message)
		{
			return Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(CreateRequestData(DialogType.Progress, message));
		}

		public void ReportProgress(object progressReporterHandle, float progressFraction, string message)
		{
			// The handle is unboxed to a Guid, so it must be the value returned by
			// ObtainProgressReporter. Any other object throws an InvalidCastException.
			Singleton<ModalDialog>.Instance.DialogManager.UpdateDialog((Guid) progressReporterHandle, progressFraction, message);
		}

		public void ReleaseProgressReporter(object progressReporterHandle)
		{
			Singleton<ModalDialog>.Instance.DialogManager.HideDialog((Guid) progressReporterHandle);
		}

		public void ReportStatus(string message)
		{
			// The returned value is discarded, so this class never hides a status prompt it shows.
			Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(CreateRequestData(DialogType.UserPrompt, message));
		}

		#endregion -- IReportsDataTransferProgress interface --

		private static RequestData CreateRequestData(DialogType dialogType, string message)
		{
			return new RequestData(dialogType, "Data Backup", message, NetworkDisplayScope.LocalNetworkGroup, RequestData.SetupMenuAppComponents());
		}
	}
}
