/*
 * Presents a file browser on the displays by handing the work to a ProjectsBrowserCommandHandler.
 * The handler receives this object as its IFileBrowserDisplayHandler, so browser output comes back
 * through SendBrowseData, ReportError and ReportStatus to the displays and the status bar. Input
 * from the displays goes on to the same handler. Project server events keep the browser in step:
 * input blocking disables its UI, a completed load or save highlights the file and re-enables it,
 * and each project path change updates the banned paths.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
	/// <summary>
	/// Assigner Function which provides a file browser.
	/// </summary>
	public class ProjectNavigatorAssignerFunction : AssignerFunction, IFileBrowserDisplayHandler
	{
		private readonly ProjectsBrowserCommandHandler browserCommandHandler;
		private readonly BlockingDialogLauncher dialogLauncher = new BlockingDialogLauncher();

		public ProjectNavigatorAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
			DisplayAs displayAs)
			: base(name, regularity, regular, index, displayAs, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			LedColourType.NotSet, true)
		{
			// Created before any event subscription, because every handler below dereferences this
			// field.
			browserCommandHandler = new ProjectsBrowserCommandHandler(this, new ProjectsBrowserCommandHandler.NameCreator());

			// Start the File Browser
			browserCommandHandler.UpdateBrowser();

			// Register for changes to busy state in the project so we can block the browser UI
			Singleton<Project>.Instance.Server.Feedback.UI.InputBlockStateChanged += BusyStateChanged;
			Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;
			Singleton<Project>.Instance.Server.State.CurrentProjectPathChanged += CurrentProjectPathHasChanged;

			// And register the base directory
			browserCommandHandler.UpdateBannedPaths(Singleton<Project>.Instance.Server.State.ProjectPath);
		}

		/// <summary>
		/// Callback when the Busy State changes for the Navigator (from WorkElement)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BusyStateChanged(object sender, BoolValueEventArgs e)
		{
			// The flag is inverted: a blocked state (true) disables the browser UI, and false
			// enables it again.
			browserCommandHandler.SetBrowserUiEnabled(!e.BoolValue);
		}

		protected override void Input(ValueEventArgs e)
		{
			browserCommandHandler.InputFromDisplay(e);
		}

		public void SendBrowseData(ValueEventArgs guiData)
		{
			SendToDisplays(guiData);
		}

		public void ReportError(string errorStr)
		{
			StatusBar.SendMessage(new ErrorMsgEventArgs(errorStr));
		}

		public void ReportStatus(string statusStr)
		{
			StatusBar.SendMessage(new StatusMsgEventArgs(statusStr));
		}

		private void CurrentProjectPathHasChanged(object sender, TextValueEventArgs e)
		{
			browserCommandHandler.UpdateBannedPaths(e.TxtValue);
		}

		private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
		{
			ServerCommandData cmdData = e.Data;
			// Only a command that has finished its main phase with a Finished status counts; other
			// states, other phases or unfinished statuses leave the browser untouched.
			if (cmdData.State == CommandState.CommandFinished &&
				cmdData.ExecPhase == WorkPhase.MainWorkPhase && cmdData.ExecStatus == WorkStatus.Finished)
			{
				if (cmdData.CmdType == CommandType.UserLoad || cmdData.CmdType == CommandType.UserSave)
				{
					// Highlights the file just loaded or saved, for example the path carried by a
					// finished UserSave.
					browserCommandHandler.SetHighlightedFilePath(cmdData.FilePath);

					// enable icon
					browserCommandHandler.SetBrowserUiEnabled(true);
				}
			}
		}
	}
}
