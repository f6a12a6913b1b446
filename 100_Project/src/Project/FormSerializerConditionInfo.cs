/*
 * Adds a PROJECTS level of console commands that drive the project server: clear, check for
 * unsaved changes, save, load, background save, info, client copy, cancel, and listing show files
 * with their metadata. The constructor passes the user projects directory and the same level name
 * and description to FileSystemDiags, then registers the commands and subscribes to the server's
 * command-state feedback. That feedback handler shares two fields with the commands: the id stored
 * by CANCEL, whose states it always prints, and the DIAG toggle, which controls whether
 * finished-command results are printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    class FormSerializerConditionInfo : FileSystemDiags
    {
        #region fields
        bool diagnosticFeedback;
        /// <summary>
        /// Holds -1 until a CANCEL command stores an id; OnCommandExecutionStateChanged compares
        /// every incoming command id against it.
        /// </summary>
        int cancelCommandId = -1;
		/// <summary>
		/// One reader instance is reused across every LSM listing.
		/// </summary>
		ProjectMetadataReader metadataReader = new ProjectMetadataReader();
		private const string LevelName = "PROJECTS";
		private const string LevelDescription = "Projects system";
		#endregion
		
		#region constructors
		public FormSerializerConditionInfo() : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
		{
            AddMenu();
		}
		#endregion

		#region methods
        private void AddMenu()
        {
            // Uses the same level name and description that the constructor passed to the base
            // class.
            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel(LevelName, LevelDescription);
            cmdLevel.AddCmd(new Cmd("CLEAR", "Clear all Clients", ClearAll));
            cmdLevel.AddCmd(new Cmd("CHECK", "Check for unsaved changes", CheckForUnsaved));
            cmdLevel.AddCmd(new Cmd("SAVE", "Save all Clients", SaveAll, new MandatoryArgument("save file", "Save file")));
            cmdLevel.AddCmd(new Cmd("LOAD", "Load all Clients", LoadAll, new MandatoryArgument("load file", "Load file")));
            cmdLevel.AddCmd(new Cmd("BGND", "Queue a background save", BackgroundSave));
            cmdLevel.AddCmd(new Cmd("INFO", "Get project system current info", ShowInfo));
            cmdLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback", ToggleDiagnosticFeedback));
            cmdLevel.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another", CopyClient, new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            cmdLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command", CancelCommand, new MandatoryArgument("cmd id", "Command ID to cancel")));
            cmdLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowFiles));
            // From here on, state changes for every server command arrive at
            // OnCommandExecutionStateChanged, whether or not DIAG is on.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged +=
                OnCommandExecutionStateChanged;
        }

        void CopyClient(UserArgumentValues args)
        {
            string source = "";
            string dest = "";
            args.GetValueForArgument("source", out source);
            args.GetValueForArgument("dest", out dest);
            Console.WriteLine("Copy {0} to {1}", source, dest);
            // Both names are looked up through SaveStore; a null for either one ends the command
            // with a console message before BuildActivator is called.
            ProxyClient sourceClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.SaveStore(source);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.SaveStore(dest);
            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BuildActivator(sourceClient, destClient);
        }

        void ToggleDiagnosticFeedback()
        {
            diagnosticFeedback = !diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagnosticFeedback);
        }

        void CancelCommand(UserArgumentValues args)
        {
            // The id goes into the field, not a local, so later state changes for that command are
            // echoed by OnCommandExecutionStateChanged.
            args.GetInt32ValueForArgument("cmd id", out cancelCommandId);
            CancelRequestState cancelRequestState = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelCommand(cancelCommandId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", cancelRequestState);
        }

        void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // This check runs before the DIAG test, so states of the command being cancelled print
            // even with diagnostics off.
            if (e.Data.Id == cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }
            if (!diagnosticFeedback)
            {
                return;
            }
            // Only the finished state prints, followed by each work element in its result.
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                foreach (WorkElementData current in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", current);
                }
            }
        }

        void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll();
        }

        void ShowInfo()
        {
            // An invalid path gets a note appended; a valid one gets an empty string.
            Console.WriteLine("Current project path is {0} {1}", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath, Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.AddDeployment();
        }
		
		void CheckForUnsaved()
		{
		    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
		}

        void SaveAll(UserArgumentValues args)
        {
            string text = "";
            args.GetValueForArgument("save file", out text);
            // Path.Combine makes the argument relative to the user projects directory, e.g. show1
            // becomes that directory joined with show1; a rooted argument replaces the directory
            // entirely.
            text = Path.Combine(SystemFilePaths.UserProjectsDir, text);
            Console.WriteLine("About to save to {0}", text);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(text);
        }

        void BackgroundSave()
        {
            ProgressFeedbackData progressFeedbackData = new ProgressFeedbackData
            {
                Handler = OnProgress
            };
            // OnProgress prints each integer progress value while the save runs.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(System.Threading.ThreadPriority.Normal, progressFeedbackData, true);
            Console.WriteLine("Waiting for command...");
            // Blocks the console thread until the completion event is signalled, so BGND returns
            // only after the save ends.
            progressFeedbackData.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        void LoadAll(UserArgumentValues args)
        {
            string text = "";
            args.GetValueForArgument("load file", out text);
            // Same path rule as SaveAll: names are taken relative to the user projects directory.
            text = Path.Combine(SystemFilePaths.UserProjectsDir, text);
            Console.WriteLine("About to load from {0}", text);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(text);
        }

		void ListShowFiles()
		{
            // m_browsePath comes from FileSystemDiags; its current position is the directory that
            // gets listed.
            List<DirItem> dirContents = FileSystemFuncs.GetDirContents(m_browsePath, null);
            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (DirItem current in dirContents)
            {
                if (!current.IsDirectoryType)
                {
                    // Metadata is read only for files and stored on the item before its fields are
                    // printed; directories print just their name.
                    current.ItemMetaData = metadataReader.GetMetadata(current.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", current.ItemName, current.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", current.ItemMetaData.Product, current.ItemMetaData.ModelStr, current.ItemMetaData.SampleRateStr);
                    Console.WriteLine("Vers: File:{0}, System:{1}", current.ItemMetaData.DataVersionInfo, current.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir: {0}", current.ItemName);
                }
                Console.WriteLine();
            }
		}
     
        // typical handler
        void OnProgress(object sender, EventArgs arg)
        {
            // Event args of any other type are ignored without output.
            IntValueEventArgs intValueEventArgs = arg as IntValueEventArgs;
            if (intValueEventArgs != null)
            {
                Console.WriteLine("Progress is {0}", intValueEventArgs.IntValue);
            }
        }
		#endregion
	}
}
