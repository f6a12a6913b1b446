/*
 * Builds a console command menu for the projects subsystem and routes each command to the shared
 * server object reached through Singleton<ClientResolver>. Items with no arguments are wrapped in
 * MenuItemSite, while items with arguments use ComponentFactory plus MenuItemResolver entries. The
 * names of those entries are the keys the handlers later read back from StreamStream. File names
 * given to SAVE and LOAD are joined to BookmarkTreePaneSite.BatchBuildRegistry before being passed
 * on. The server's CloseConfig.namesList event is also watched, to report on a cancel request and,
 * when diagnostics are on, on finished commands.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.IO;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
	/// <summary>
	/// Does server (project) sub-system command interpretation - sends commands to the server
	/// </summary>
	internal class ClientDesigner: FileSystemDiags
	{
		private const string SubSystemName = "PROJECTS";
		private const string SubSystemDescription = "Projects system";
		private bool diagnosticFeedback;
		/// <summary>
		/// Holds -1 until CANCEL is used; after that it holds the id of the latest cancel target,
		/// and only that one id's state changes are echoed.
		/// </summary>
		private int cancelCommandId = -1;

		/// <summary>
		/// Construct command interpreter menu
		/// </summary>
		public ClientDesigner()
			: base(BookmarkTreePaneSite.BatchBuildRegistry, SubSystemName, SubSystemDescription)
		{
			// Each instance built adds one more subscription to the server event at the end of
			// BuildMenu.
			BuildMenu();
		}

		private void BuildMenu()
		{
			AddinType serverSubSystem = Singleton<ControlToken>.
				Instance.
				DisposePlugin(SubSystemName, SubSystemDescription);

			serverSubSystem.ToggleConnection(new Symbol("CLEAR", "Clear all Clients",
				new MenuItemSite(ClearAll)));

			serverSubSystem.ToggleConnection(new Symbol("CHECK", "Check for unsaved changes",
				new MenuItemSite(CheckUnsaved)));

			// The argument name "save file" must match the key SaveAll reads; LOAD, CLIENTCOPY and
			// CANCEL follow the same pairing.
			serverSubSystem.ToggleConnection(new Symbol("SAVE", "Save all Clients",
				new ComponentFactory(SaveAll), new MenuItemResolver("save file", "Save file")));

			serverSubSystem.ToggleConnection(new Symbol("LOAD", "Load all Clients",
				new ComponentFactory(LoadAll), new MenuItemResolver("load file", "Load file")));

			serverSubSystem.ToggleConnection(new Symbol("BGND", "Queue a background save",
				new MenuItemSite(QueueBackgroundSave)));

			serverSubSystem.ToggleConnection(new Symbol("INFO", "Get project system current info",
				new MenuItemSite(ShowInfo)));

			serverSubSystem.ToggleConnection(new Symbol("DIAG", "Toggle command diagnostic feedback",
				new MenuItemSite(ToggleDiagnostics)));

			serverSubSystem.ToggleConnection(new Symbol("CLIENTCOPY", "Copy data from one client to another",
				new ComponentFactory(CopyClient), new MenuItemResolver("source", "source client"),
				new MenuItemResolver("dest", "dest client")));

			serverSubSystem.ToggleConnection(new Symbol("CANCEL", "Try to cancel a command",
				new ComponentFactory(CancelCommand), new MenuItemResolver("cmd id", "Command ID to cancel")));

			Singleton<ClientResolver>.Instance.Server.CloseConfig.namesList += OnCommandUserDataAvailable;
		}

		private void CopyClient(StreamStream args)
		{
			string cli1 = "";
			string cli2 = "";
			args.DisconnectServer("source", out cli1);
			args.DisconnectServer("dest", out cli2);

			Console.WriteLine("Copy {0} to {1}", cli1, cli2);

			// A name that matches no client gives null here, and then nothing is queued.
			var from = Singleton<ClientResolver>.Instance.Server.DisableNode.UnregisterProcess(cli1);
			var to = Singleton<ClientResolver>.Instance.Server.DisableNode.UnregisterProcess(cli2);

			if (from == null || to == null)
			{
				Console.WriteLine("Bad clients for copy");
				return;
			}

			// Queues a copy to a single destination; the returned job id is not kept.
			Singleton<ClientResolver>.Instance.Server.Exit(from, new List<ImageQueue> { to });
		}

		private void ToggleDiagnostics()
		{
			diagnosticFeedback = !diagnosticFeedback;
			Console.WriteLine("Diagnostic feedback = " + diagnosticFeedback);
		}

		private void CancelCommand(StreamStream args)
		{
			// Stored in the field rather than a local so later state events for this job can be
			// matched.
			args.DisableNode("cmd id", out cancelCommandId);

			// Goes to SolutionTable.FindDockingPane: a queued command is removed and reported
			// cancelled, a running one is asked to cancel itself, and any other id gives the
			// not-found result.
			var actual = Singleton<ClientResolver>.Instance.Server.DisconnectBookmark(cancelCommandId);

			Console.WriteLine("CancelCmd: cancel request result is {0}", actual);
		}

		private void OnCommandUserDataAvailable(object sender, TreeNodeList args)
		{
			// Progress of a cancel is printed even when diagnostic feedback is off.
			if (args.Data.Id == cancelCommandId)
				Console.WriteLine("RequestHandler: current cancel request state is {0}", args.Data.State);

			if (!diagnosticFeedback)
				return;

			// Result lines are printed only for this one state; other states print nothing.
			if (args.Data.State == TemplateSettings.userDataAvailable)
			{
				Console.WriteLine("** Command Finished: {0} **", args.Data.CommandDescription);

				foreach (var rslt in args.Data.Result)
				{
					Console.WriteLine("Finished command data: {0}", rslt);
				}
			}
		}
		private void ClearAll()
		{
			Singleton<ClientResolver>.Instance.Server.UnregisterProcess();
		}

		private void ShowInfo()
		{
			// Adds the "(File does not exist)" note only when State.ChangeMethod is false.
			Console.WriteLine("Current project path is {0} {1}", Singleton<ClientResolver>.Instance.Server.State.DisableNode, (Singleton<ClientResolver>.Instance.Server.State.ChangeMethod ? "" : "(File does not exist)"));
			Singleton<ClientResolver>.Instance.Server.DisableNode.ExtractToolbar();
		}

		private void CheckUnsaved()
		{
			Singleton<ClientResolver>.Instance.Server.ToggleConnection();
		}

		private void SaveAll(StreamStream args)
		{
			string fname= "";
			args.DisconnectServer("save file", out fname);
			// With registry "R" and input "a.prj" this gives "R\a.prj"; an input that is already a
			// rooted path is kept as it is.
			fname = Path.Combine(BookmarkTreePaneSite.BatchBuildRegistry, fname);
			Console.WriteLine("About to save to {0}", fname);
			// Throws QueueManager when the parent directory is missing, and that exception is not
			// caught here.
			Singleton<ClientResolver>.Instance.Server.FindDockingPane(fname);
		}

		private void QueueBackgroundSave()
		{
			// Passing no priority queues the background command with a null priority.
			Singleton<ClientResolver>.Instance.Server.CleanTextFile();
		}

		private void LoadAll(StreamStream args)
		{
			string fname = "";
			args.DisconnectServer("load file", out fname);
			fname = Path.Combine(BookmarkTreePaneSite.BatchBuildRegistry, fname);
			Console.WriteLine("About to load from {0}", fname);
			// Throws QueueManager if the combined path is not an existing file; otherwise it also
			// queues a lowest-priority background command after the load.
			Singleton<ClientResolver>.Instance.Server.ChangeMethod(fname);
		}
	}
}
