/*
 * Registers a PROJECTS level of console commands with the command interpreter and maps each one to
 * a call on the project server singleton. Save and load file names are joined onto the user
 * projects directory, while the listing command browses the directory state held by the base
 * class. The class also subscribes to the server's command state feedback. For that feedback it
 * prints the state of the last id passed to CANCEL and, while DIAG is on, the results of finished
 * commands.
 */
using System;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    class ProjectCommands : FileSystemDiags
    {
        private const string LevelName = "PROJECTS";
        private const string LevelDescription = "Projects system";
        /// <summary>
        /// Toggled by DIAG; gates the finished-command output in OnCommandExecutionStateChanged.
        /// </summary>
        bool diagnosticFeedback = false;
        /// <summary>
        /// Id from the latest CANCEL, starting at -1 before any cancel is issued.
        /// </summary>
        int cancelCommandId = -1;
        
        private ProjectMetadataReader metadataReader = new ProjectMetadataReader();

        /// <summary>
        /// Registration happens here, so constructing this object both adds the console level and
        /// subscribes to server feedback.
        /// </summary>
        public ProjectCommands() : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
        {
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            var level = Singleton<Interp>.Instance.FindOrAddLevel(LevelName, LevelDescription);
            level.AddCmd(new Cmd("CLEAR", "Clear all Clients", ClearAll));
            level.AddCmd(new Cmd("CHECK", "Check for unsaved changes", CheckUnsaved));
            level.AddCmd(new Cmd("SAVE", "Save all Clients", SaveAll, new MandatoryArgument("save file", "Save file") ));
            level.AddCmd(new Cmd("LOAD", "Load all Clients", LoadAll, new MandatoryArgument("load file", "Load file")));
            level.AddCmd(new Cmd("BGND", "Queue a background save", BackgroundSave));
            level.AddCmd(new Cmd("INFO", "Get project system current info", ShowInfo));
            level.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback", ToggleDiagnostics));
            level.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another", CopyClient, new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            level.AddCmd(new Cmd("CANCEL", "Try to cancel a command", CancelCommand, new MandatoryArgument("cmd id", "Command ID to cancel")));
            level.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowFiles));
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;
        }

        /// <summary>
        /// Both names go through Clients.UncheckDisk; if either lookup yields null, a message is
        /// printed and nothing is queued. Otherwise PublishQueue receives the source client first,
        /// then the destination.
        /// </summary>
        private void CopyClient(UserArgumentValues args)
        {
            string src = "";
            string dst = "";
            args.GetValueForArgument("source", out src);
            args.GetValueForArgument("dest", out dst);

            Console.WriteLine("Copy {0} to {1}", src, dst);

            var sclient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.UncheckDisk(src);
            var dclient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.UncheckDisk(dst);
            if (sclient == null || dclient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.PublishQueue(sclient, dclient);
        }

        private void ToggleDiagnostics()
        {
            diagnosticFeedback = !diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagnosticFeedback);
        }

        private void CancelCommand(UserArgumentValues args)
        {
            // The parsed id is kept in the field so that later state events for this command are
            // printed by OnCommandExecutionStateChanged.
            args.GetInt32ValueForArgument("cmd id", out cancelCommandId);
            var result = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelCommand(cancelCommandId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", result);
        }

        /// <summary>
        /// Runs for every server command state change. The cancel-id line prints whether DIAG is on
        /// or off, while finished-command details print only with DIAG on and only for
        /// CommandFinished, one line per result entry.
        /// </summary>
        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            if (e.Data.Id == cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }

            if (!diagnosticFeedback) return;
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);

                foreach (var data in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", data);
                }
            }
        }

        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll();
        }

        private void ShowInfo()
        {
            // The "(File does not exist)" suffix appears only when the server reports the project
            // path as not valid.
            Console.WriteLine(@"Current project path is {0} {1}", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath, Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.OrderLine();
        }

        private void CheckUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(UserArgumentValues args)
        {
            string fname = "";
            args.GetValueForArgument("save file", out fname);
            // A relative name is placed under the user projects directory; Path.Combine keeps a
            // rooted argument as given. For example, "show1" becomes the projects directory plus
            // "show1".
            fname = System.IO.Path.Combine(SystemFilePaths.UserProjectsDir, fname);
            Console.WriteLine(@"About to save to {0}", fname);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(fname);
        }

        /// <summary>
        /// Blocks the console thread on the feedback's completion event until it is signalled,
        /// while progress reports arrive through OnProgress.
        /// </summary>
        void BackgroundSave()
        {
            var feedbackData = new ProgressFeedbackData { Handler = OnProgress };
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedbackData, true);
            Console.WriteLine("Waiting for command...");
            feedbackData.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(UserArgumentValues args)
        {
            string fname = "";
            args.GetValueForArgument("load file", out fname);
            fname = System.IO.Path.Combine(SystemFilePaths.UserProjectsDir, fname);
            Console.WriteLine(@"About to load from {0}", fname);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(fname);
        }

        private void ListShowFiles()
        {
            // Lists the base class's current browse directory. Each file has its metadata read and
            // stored on the item before its time, product, model, sample rate and version info are
            // printed, and directories print by name only.
            var ddir = PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (var item in ddir)
            {
                if (!item.IsDirectoryType)
                {
                    item.ItemMetaData = metadataReader.GetMetadata(item.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", item.ItemName, item.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", item.ItemMetaData.Product, item.ItemMetaData.Model, item.ItemMetaData.SampleRate);
                    Console.WriteLine("Vers: File:{0}, System:{1}", item.ItemMetaData.DataVersionInfo, item.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir: {0}", item.ItemName);
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Only events carrying IntValueEventArgs print a progress value; other event args are
        /// ignored.
        /// </summary>
        private void OnProgress(object sender, EventArgs args)
        {
            IntValueEventArgs e = args as IntValueEventArgs;
            if (e != null)
            {
                Console.WriteLine("Progress is {0}", e.IntValue);
            }
        }
    }
}
