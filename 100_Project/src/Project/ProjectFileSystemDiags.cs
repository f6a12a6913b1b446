/*
 * Registers a PROJECTS level of console diagnostic commands with the shared command interpreter
 * and routes each one to the project server singleton, printing results to the console. The base
 * FileSystemDiags is given the user projects directory, and LSM lists the inherited browse
 * position m_browsePath with metadata for each file. The constructor registers every command and
 * subscribes to the server's command state events; that handler reads the cancelCommandId and
 * diagFeedback fields that CANCEL and DIAG set. BGND blocks its caller until the background save
 * signals completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRORA.CmdInterp; 
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

using PRIRORA.TalbeVik.FileSystem; 

namespace Project
{
    class ProjectFileSystemDiags : FileSystemDiags
    {
        private const string LevelName = "PROJECTS"; // Must be uppercase
        private const string LevelDescription = "Projects system";
        private bool diagFeedback;
        /// <summary>
        /// Stays -1 until the first CANCEL, then holds the id last given to CANCEL, so state events
        /// for that command are printed even while DIAG is off.
        /// </summary>
        private int cancelCommandId = -1;
        ProjectMetadataReader metadataReader= new ProjectMetadataReader();

        public ProjectFileSystemDiags() : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
        {
            AddCommands();
        }


        // Add Command Interp object
        private void AddCommands()
        {
            CmdLevel commandLevel = Singleton<Interp>.Instance.FindOrAddLevel(LevelName, LevelDescription);
            commandLevel.AddCmd(new Cmd("CLEAR", "Clear all Clients", ClearAll));
            commandLevel.AddCmd(new Cmd("CHECK", "Check for unsaved changes", CheckUnsaved));
            commandLevel.AddCmd(new Cmd("SAVE", "Save all Clients", SaveAll,
                                        new MandatoryArgument("save file", "Save file")));
            commandLevel.AddCmd(new Cmd("LOAD", "Load all Clients", LoadAll,
                                        new MandatoryArgument("load file", "Load file")));
            commandLevel.AddCmd(new Cmd("BGND", "Queue a background save", BackgroundSave));
            commandLevel.AddCmd(new Cmd("INFO", "Get project system current info", Info));
            commandLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback", ToggleDiag));
            commandLevel.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another", ClientCopy,
                                        new MandatoryArgument("source", "source client"),
                                        new MandatoryArgument("dest", "dest client")));
            commandLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command", CancelCommand,
                                        new MandatoryArgument("cmd id", "Command ID to cancel")));
            commandLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShows));
            // Every command state change the server reports reaches OnCommandStateChanged, which
            // filters by the cancel id and the DIAG flag.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged +=
                new EventHandler<ServerCommandDataEventArgs>(OnCommandStateChanged);
        }

        private void ClientCopy(UserArgumentValues args)
        {
            string source = "";
            string dest = "";
            args.GetValueForArgument("source", out source);
            args.GetValueForArgument("dest", out dest);
            Console.WriteLine("Copy {0} to {1}", source, dest);
            // Both names are resolved through Clients.DeleteMemory; if either call returns null,
            // the copy is abandoned before BatchBuild runs.
            ProxyClient sourceClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.DeleteMemory(source);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.DeleteMemory(dest);
            if ((sourceClient == null) || (destClient == null))
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BatchBuild(sourceClient, destClient);
        }

        private void ToggleDiag()
        {
            // The flag starts false, so the first DIAG turns feedback on and the next turns it
            // off.
            diagFeedback = !diagFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagFeedback);
        }

        private void CancelCommand(UserArgumentValues args)
        {
            // The id is stored in the field before the request is sent, so state events raised
            // during or after the call are matched against it.
            args.GetInt32ValueForArgument("cmd id", out cancelCommandId);
            CancelRequestState state = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelCommand(cancelCommandId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", state);
        }

        /// <summary>
        /// Runs on whichever thread raises the server event, not necessarily the console thread.
        /// </summary>
        private void OnCommandStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // This check comes before the DIAG test, so the cancelled command's state is always
            // reported.
            if (e.Data.Id == cancelCommandId)
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            if (diagFeedback == false)
                return;
            
            // With DIAG on, only finished commands are printed, followed by each WorkElementData
            // in their result.
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                foreach (WorkElementData data in e.Data.Result)
                    Console.WriteLine("Finished command data: {0}", data);
            }
        }

        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll();
        }

        private void Info()
        {
            // A valid path is printed with nothing after it; an invalid one is followed by a note
            // that the file does not exist.
            Console.WriteLine("Current project path is {0} {1}",
                              Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,
                              Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid
                                  ? ""
                                  : "(File does not exist)");
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.ConnectForm();
        }

        private void CheckUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(UserArgumentValues args)
        {
            string path = "";
            args.GetValueForArgument("save file", out path);
            // Path.Combine returns the argument unchanged when it is rooted, so an absolute path
            // is used as given; a relative one such as a.prj becomes UserProjectsDir\a.prj.
            path = Path.Combine(SystemFilePaths.UserProjectsDir, path);
            Console.WriteLine("About to save to {0}", path);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(path);
        }

        private void BackgroundSave()
        {
            var feedback = new ProgressFeedbackData();
            feedback.Handler = OnProgress;
            // OnProgress receives the progress callbacks while the save runs.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedback, true);
            Console.WriteLine("Waiting for command...");
            // Blocks this command until the save sets CompletionResetEvent, so BGND does not
            // return before the save ends.
            feedback.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(UserArgumentValues args)
        {
            string path = "";
            args.GetValueForArgument("load file", out path);
            // Uses the same combining rule as SAVE, so relative names resolve under the user
            // projects directory.
            path = Path.Combine(SystemFilePaths.UserProjectsDir, path);
            Console.WriteLine("About to load from {0}", path);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(path);
        }

        private void ListShows()
        {
            List<DirItem> items = FileSystemFuncs.GetDirContents(m_browsePath);
            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (DirItem item in items)
            {
                // Metadata is read only for files and stored on the DirItem before printing;
                // directories are printed by name only.
                if (!item.IsDirectoryType)
                {
                    item.ItemMetaData = metadataReader.GetMetadata(item.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", item.ItemName, item.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", item.ItemMetaData.Product, item.ItemMetaData.ModelStr, item.ItemMetaData.SampleRateStr);
                    Console.WriteLine("Vers: File:{0}, System:{1}", item.ItemMetaData.DataVersionInfo, item.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir: {0}", item.ItemName);
                }
                Console.WriteLine();
            }
        }

        private void OnProgress(object sender, EventArgs e)
        {
            // Only IntValueEventArgs carry a progress value; any other EventArgs is ignored.
            var intArgs = e as IntValueEventArgs;
            if (intArgs != null)
            {
                Console.WriteLine("Progress is {0}", intArgs.IntValue);
            }
        }
    }
}
