using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

using System.IO;
using System.Threading;

namespace Project
{
    /// <summary>
    /// Implements a plugin to support the file system for loading/saving projects, as well as
    /// any housekeeping for checking for unsaved changes.
    /// </summary>
    class ProjectsPlugin : FileSystemDiags
    {
        private const string CmdLevelName = "PROJECTS";
        private const string CmdLevelDescription = "Projects system";
        private bool diagnosticsEnabled;
        /// <summary>
        /// The value stays -1 until CANCEL has been used. Afterwards it holds the last id entered,
        /// and status events for that id are always printed whether or not diagnostics are on.
        /// </summary>
        private int cancelCommandId = -1;
        private ProjectMetadataReader metadataReader = new ProjectMetadataReader();

        /// <summary>
        /// Constructor sets up the state (not the Project system,
        /// which will have gone through its construction
        /// process already by this point).
        /// </summary>
        public ProjectsPlugin()
            : base(SystemFilePaths.UserProjectsDir,
                   "PROJECTS", "Projects system")
        {
            SetupCommands();
        }

        /// <summary>
        /// This creates the command line area and commands to support handling the file system.
        /// </summary>
        private void SetupCommands()
        {
            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel(CmdLevelName, CmdLevelDescription);

            cmdLevel.AddCmd(new Cmd("CLEAR", "Clear all Clients", ClearAll));
            cmdLevel.AddCmd(new Cmd("CHECK", "Check for unsaved changes", CheckForUnsaved));
            cmdLevel.AddCmd(new Cmd("SAVE", "Save all Clients", SaveAll,
                                     new MandatoryArgument("save file", "Save file")));
            cmdLevel.AddCmd(new Cmd("LOAD", "Load all Clients", LoadAll,
                                     new MandatoryArgument("load file", "Load file")));
            cmdLevel.AddCmd(new Cmd("BGND", "Queue a background save", BackgroundSave));
            cmdLevel.AddCmd(new Cmd("INFO", "Get project system current info", PrintInfo));
            cmdLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback", ToggleDiagnostics));
            cmdLevel.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another", CopyClient,
                                     new MandatoryArgument("source", "source client"),
                                     new MandatoryArgument("dest", "dest client")));

            cmdLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command", CancelCommand,
                                            new MandatoryArgument("cmd id", "Command ID to cancel")));
            cmdLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.",
                                    ListShowMetadata));

            // The console subscribes to the server's status events once, at construction. Without
            // that subscription neither cancel feedback nor diagnostics would be shown.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged +=
                OnCommandExecutionStateChanged;
        }

        private void CopyClient(UserArgumentValues args)
        {
            string source = "";
            string dest = "";
            args.GetValueForArgument("source", ref source);
            args.GetValueForArgument("dest", ref dest);
            Console.WriteLine("Copy {0} to {1}", source, dest);
            // SaveView is asked for each client by name. A null for either one aborts the copy
            // before ResolveDomain is called.
            ProxyClient sourceClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.SaveView(source);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.SaveView(dest);
            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.ResolveDomain(sourceClient, destClient);
        }

        /// <summary>
        /// Can toggle command feedback.
        /// </summary>
        private void ToggleDiagnostics()
        {
            diagnosticsEnabled = !diagnosticsEnabled;
            Console.WriteLine("Diagnostic feedback = " + diagnosticsEnabled.ToString());
        }

        /// <summary>
        /// Issues a cancel request for a command id.
        /// </summary>
        private void CancelCommand(UserArgumentValues args)
        {
            // If the argument cannot be parsed, the ref variable keeps its previous value, so the
            // id from an earlier cancel may be sent again.
            args.GetInt32ValueForArgument("cmd id", ref cancelCommandId);

            // Send cancel command to server.
            CancelRequestState crs =
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelCommand(cancelCommandId);

            Console.WriteLine("CancelCmd: cancel request result is {0}", crs);
        }

        /// <summary>
        /// Writes out any received events.
        /// </summary>
        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // The cancel-id match is checked before the diagnostics gate, so cancel progress is
            // reported even with diagnostics off.
            if (e.Data.Id == cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}",
                                  e.Data.State);
            }

            if (!diagnosticsEnabled) // Not diagnostics mode...
                return;

            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                foreach (WorkElementData data in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", data);
                }
            }
        }

        /// <summary>
        /// This causes a clear of all Clients.
        /// </summary>
        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll();
        }

        /// <summary>
        /// Prints status.
        /// </summary>
        private void PrintInfo()
        {
            Console.WriteLine("Current project path is {0} {1}",
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.EnableDialog();
        }

        /// <summary>
        /// This causes a check for unsaved changes, using the base project
        /// system.
        /// </summary>
        private void CheckForUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        /// <summary>
        /// This saves all Clients to a given filename supplied by the user,
        /// relative to the user projects directory.
        /// </summary>
        private void SaveAll(UserArgumentValues args)
        {
            string fileName = "";
            args.GetValueForArgument("save file", ref fileName);
            // Path.Combine returns the user's argument unchanged when it is rooted, so an absolute
            // path is saved there rather than under the projects directory.
            fileName = Path.Combine(SystemFilePaths.UserProjectsDir, fileName);

            Console.WriteLine("About to save to {0}", fileName);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(fileName);
        }

        /// <summary>
        /// This sends a background save request, then waits until it
        /// has completed, reporting progress through an EventHandler.
        /// </summary>
        private void BackgroundSave()
        {
            var feedbackData = new ProgressFeedbackData
            {
                Handler = OnProgress
            };

            // The console thread blocks below until CompletionResetEvent is signalled. If the save
            // never completes, this command never returns.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedbackData, true); // Save stuff.

            Console.WriteLine("Waiting for command...");
            feedbackData.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        /// <summary>
        /// This opens a given filename supplied by the user, relative
        /// to the user projects directory.
        /// </summary>
        private void LoadAll(UserArgumentValues args)
        {
            string filename = "";
            args.GetValueForArgument("load file", ref filename);
            // As with SAVE, an absolute argument replaces the projects directory instead of being
            // joined to it.
            filename = Path.Combine(SystemFilePaths.UserProjectsDir, filename);

            Console.WriteLine("About to load from {0}", filename);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(filename);
        }

        /// <summary>
        /// Test stub check of new FileSystemFuncs library which scans directory and
        /// extracts metadata from any show files.
        /// </summary>
        private void ListShowMetadata()
        {
            List<DirItem> contents = FileSystemFuncs.GetDirContents(m_browsePath);
            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);

            foreach (DirItem item in contents)
            {
                if (!item.IsDirectoryType)
                {
                    //  This is a show file.
                    item.ItemMetaData = metadataReader.GetMetadata(item.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", item.ItemName, item.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", item.ItemMetaData.Product, item.ItemMetaData.ModelStr,
                        item.ItemMetaData.SampleRateStr);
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
        /// Event handler for showing progress.
        /// </summary>
        private void OnProgress(object sender, EventArgs e)
        {
            IntValueEventArgs progress = e as IntValueEventArgs;
            if (progress != null)
            {
                Console.WriteLine("Progress is {0}", progress.IntValue);
            }
        }
    }
}
