/*
 * Registers a PROJECTS command level with the command interpreter and maps each text command to a
 * handler that forwards to the singleton project server: clearing, checking for unsaved changes,
 * saving, loading, copying between clients, cancelling queued commands and listing the browse
 * directory with metadata. The constructor passes the user projects directory to the
 * FileSystemDiags base and then registers the commands. Save and load resolve the typed file name
 * against that same directory. Command state changes from the server arrive through one subscribed
 * handler, which reports on the job last passed to CANCEL and, while DIAG is on, prints the
 * results of finished commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Mostly used for TERMINAL diagnostic, but also has utility methods for the GUI
	/// </summary>
	internal class AssistantLayoutDatabaseEditor : FileSystemDiags
	{
		private const string LevelName = "PROJECTS";
		private const string LevelDescription = "Projects system";

		/// <summary>
		/// Off by default and flipped by DIAG; OnCommandExecutionStateChanged reads it to decide
		/// whether finished-command results are printed.
		/// </summary>
		private bool diagFeedback;
		/// <summary>
		/// Holds the job id last passed to CANCEL. It stays -1 until then, so state changes are
		/// only echoed after a cancel request.
		/// </summary>
		private int cancelJobId = -1;
		private ProjectMetadataReader metadataReader = new ProjectMetadataReader();

		public AssistantLayoutDatabaseEditor() : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
		{
			RegisterCommands();
		}

		/// <summary>
		/// CLEAR   - Clear all Clients
		/// CHECK   - Check for unsaved changes
		/// SAVE    - Save to project to pre-defined path
		/// LOAD    - Load an existing project from pre-defined path
		/// BGND    - Queue a background save with progressreporting
		/// INFO    - List info about project system
		/// CANCEL  - Try to cancel a command in the queue
		/// DIAG    - Toggle diagnostic feedback
		/// </summary>
		private void RegisterCommands()
		{
			// The level is found or added with the same name and description that were given to
			// the base constructor.
			CmdLevel diagmessagepanelLevel = Singleton<Interp>.Instance.FindOrAddLevel(LevelName, LevelDescription);

			diagmessagepanelLevel.AddCmd(new Cmd("CLEAR", "Clear all Clients.", ClearAllCmd));
			diagmessagepanelLevel.AddCmd(new Cmd("CHECK", "Check for unsaved changes.", CheckForUnsavedCmd));
			diagmessagepanelLevel.AddCmd(new Cmd("SAVE", "Save all Clients.", SaveCmd, new MandatoryArgument("save file", "Save file")));
			diagmessagepanelLevel.AddCmd(new Cmd("LOAD", "Load all Clients.", LoadCmd, new MandatoryArgument("load file", "Load file")));
			diagmessagepanelLevel.AddCmd(new Cmd("BGND", "Queue a background sav.e", BackgroundSaveCmd));
			diagmessagepanelLevel.AddCmd(new Cmd("INFO", "Get project system current info.", InfoCmd));
			diagmessagepanelLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.", ToggleDiagCmd));
			diagmessagepanelLevel.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another.", ClientCopyCmd,
			new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
			diagmessagepanelLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.", CancelCmd,
				new MandatoryArgument("cmd id", "Command ID to cancel")));
			diagmessagepanelLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowsCmd));

			// Each instance adds one more handler to the server feedback event, and nothing in
			// this class removes it.
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;
		}

		private void ClientCopyCmd(UserArgumentValues args)
		{
			string source = "";
			string dest = "";
			args.GetValueForArgument("source", out source);
			args.GetValueForArgument("dest", out dest);
			Console.WriteLine("Copy {0} to {1}", source, dest);

			ProxyClient sourceProxyClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.GenerateStore(source);
			ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.GenerateStore(dest);
			// Both names must resolve to clients. If either lookup returns null, nothing is
			// copied.
			if (sourceProxyClient == null || destClient == null)
			{
				Console.WriteLine("Bad clients for copy");
				return;
			}

			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.ExitProcess(sourceProxyClient, destClient);
		}

		private void ToggleDiagCmd()
		{
			diagFeedback = !diagFeedback;
			Console.WriteLine("Diagnostic feedback = " + diagFeedback);
		}
		private void CancelCmd(UserArgumentValues args)
		{
			// The parsed id is stored in the field before the cancel request, so state events for
			// that job that arrive later are printed.
			args.GetInt32ValueForArgument("cmd id",out cancelJobId);
			CancelRequestState cancelRequest = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelQueuedCommand(cancelJobId);
			Console.WriteLine("CancelCmd: cancel request result is {0}", cancelRequest);
		}

		private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
		{
			// This check runs on every state change, whether or not DIAG is on.
			if (e.Data.Id == cancelJobId)
			{
				Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
			}
			if (diagFeedback)
			{
				// Results are listed only once a command reaches CommandFinished, not on
				// intermediate states.
				if (e.Data.State == CommandState.CommandFinished)
				{
					Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);

					foreach (WorkElementData workElementData in e.Data.Result)
					{
						Console.WriteLine("Finished command data: {0}", workElementData);
					}
				}
			}
		}

		private void ClearAllCmd()
		{
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll("Local Server Code");
		}

		private void InfoCmd()
		{
			// Prints the stored path and appends "(File does not exist)" when ProjectPathValid is
			// false.
			Console.WriteLine("Current project path is {0} {1}", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)"));
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.GeneratePage();
		}

		private void CheckForUnsavedCmd()
		{
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
		}

		private void SaveCmd(UserArgumentValues args)
		{
			string file = "";
			args.GetValueForArgument("save file", out file);
			// Path.Combine returns the second argument unchanged when it is rooted, so an absolute
			// file argument is used as given.
			file = Path.Combine(SystemFilePaths.UserProjectsDir, file);
			Console.WriteLine("About to save to {0}", file);
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(file, "TERMINAL DIAGNOSTIC");
		}

		private void BackgroundSaveCmd()
		{
			ProgressFeedbackData progressFeedbackData = new ProgressFeedbackData
			{
				Handler = OnProgress
			};

			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(System.Threading.ThreadPriority.Normal, progressFeedbackData, true);
			Console.WriteLine("Waiting for command...");
			// Blocks this command until the background save signals CompletionResetEvent. Progress
			// reported through OnProgress is printed as it arrives.
			progressFeedbackData.CompletionResetEvent.WaitOne();
			Console.WriteLine("Background save finished!");
		}

		private void LoadCmd(UserArgumentValues args)
		{
			string file = "";
			args.GetValueForArgument("load file",out file);
			file = Path.Combine(SystemFilePaths.UserProjectsDir, file);
			Console.WriteLine("About to load from {0}", file);
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(file, "TERMINAL DIAGNOSTIC");
		}

		private void ListShowsCmd()
		{
			// m_browsePath is inherited from FileSystemDiags, and its CurPos is the directory
			// printed below.
			List<DirItem> contents = FileSystemFuncs.GetDirContents(m_browsePath,null);

			Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
			foreach (DirItem fsItem in contents)
			{
				// Metadata is read and stored on each item before printing, for files and
				// directories alike.
				fsItem.ItemMetaData = metadataReader.GetMetadata(fsItem);
				if (!fsItem.IsDirectoryType)
				{
					Console.WriteLine("File:{0}: Mod time:{1} Template:{2}", fsItem.ItemName, fsItem.ItemMetaData.ModTime, fsItem.ItemMetaData.IsSystemTemplateItem);
					Console.WriteLine("Info:{0}, {1}, {2}", fsItem.ItemMetaData.Product, fsItem.ItemMetaData.ModelStr, fsItem.ItemMetaData.SampleRateStr);
					Console.WriteLine("Vers:File:{0}, System:{1}", fsItem.ItemMetaData.DataVersionInfo, fsItem.ItemMetaData.SystemVersionInfo);
				}
				else
				{
					Console.WriteLine("Dir:{0}: Template:{1}", fsItem.ItemName, fsItem.ItemMetaData.IsSystemTemplateItem);
				}

				Console.WriteLine();
			}
		}

		private void OnProgress(object sender, EventArgs e)
		{
			// Only IntValueEventArgs carries a progress value. Any other event args are ignored
			// without output.
			IntValueEventArgs l = e as IntValueEventArgs;
			if (l != null)
			{
				Console.WriteLine("Progress is {0}", l.IntValue);
			}
		}
	}
}
