/*
 * Registers a PROJECTS level of console diagnostic commands with the command interpreter and maps
 * each one to a call on the project server singleton. The constructor passes the user projects
 * directory and the level name to the FileSystemDiags base. Its browse position, m_browsePath,
 * resolves paths for LSM and ViewXml, while Save and Load combine names with the user projects
 * directory instead. Two fields carry state across commands: diagFeedback gates printing of
 * finished-command results, and cancelCmdId holds the last id given to CANCEL so the state-change
 * handler can report on it. BGnd blocks the console thread until the background save signals
 * completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    internal class ServerCommandHandler : FileSystemDiags
    {
        private const string CmdLevelName = "PROJECTS";
        private const string CmdLevelDescription = "Projects system";
        /// <summary>
        /// Off by default; while false, OnCommandExecutionStateChanged prints only the cancel
        /// tracking line, not finished-command results.
        /// </summary>
        private bool diagFeedback = false;
        /// <summary>
        /// Starts at -1 and is overwritten by each CANCEL, so only the most recently cancelled id
        /// is echoed.
        /// </summary>
        private int cancelCmdId = -1;
        /// <summary>
        /// One reader instance is reused for every item listed by LSM.
        /// </summary>
        private readonly ProjectMetadataReader metadataReader = new ProjectMetadataReader();

        public ServerCommandHandler()
            : base(SystemFilePaths.UserProjectsDir, CmdLevelName, CmdLevelDescription)
        {
            // Registration runs in the constructor, so the commands and the execution-state
            // subscription exist as soon as the handler is built.
            AddCommands();
        }

         /// <summary>
        /// Register the project system diagnostic commands.
        /// </summary>
        private void AddCommands()
        {
            // Add our CmdInterp to interpret our commands
            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel(CmdLevelName, CmdLevelDescription);
            // Add commands
            cmdLevel.AddCmd(new Cmd("CLear", "Clear all Clients.", ClearAll));
            cmdLevel.AddCmd(new Cmd("CHeck", "Check for unsaved changes.", CheckUnsaved));
            // Argument names given here must match the strings the handlers pass to
            // GetValueForArgument, e.g. "save file" in SaveAll and "load file" in LoadAll.
            cmdLevel.AddCmd(new Cmd("Save", "Save all Clients.", SaveAll, new MandatoryArgument("save file", "Save file")));
            cmdLevel.AddCmd(new Cmd("Load", "Load all Clients.", LoadAll, new MandatoryArgument("load file", "Load file")));
            cmdLevel.AddCmd(new Cmd("BGnd", "Queue a background save.", BackgroundSave));
            cmdLevel.AddCmd(new Cmd("Info", "Get project system current info.", ShowInfo));
            cmdLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.", ToggleDiagFeedback));
            cmdLevel.AddCmd(new Cmd("ClientCopy", "Copy data from one client to another.", ClientCopy, new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            // The "cmd id" argument is read as an Int32 by CancelCmd, so the name must stay in
            // step with that call.
            cmdLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.", CancelCmd,
                new MandatoryArgument("cmd id", "Command ID to cancel")));
            cmdLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowMetadata));
            cmdLevel.AddCmd(new Cmd("SafeShutdown", "Test the server safe shutdown commands.", TestSafeShutdown));
            // Optional argument: with no interval given, SetBackgroundInterval changes nothing and
            // only prints the current value.
            cmdLevel.AddCmd(new Cmd("BackgroundInt", "Set the current interval in seconds between background save attempts.", SetBackgroundInterval, new OptionalArgument("interval", "Save interval in seconds, or blank to show current value")));
            
            // ViewXml is registered only in development mode, so the command does not exist at
            // this level otherwise.
            if(ProcessUtil.IsInDevelopmentMode)
            {
                cmdLevel.AddCmd(new Cmd("ViewXml", "<showfile.show> Extract and view showfile XML data.", ViewShowfileXml));
            }

            // Every command execution state change from the server feedback reaches
            // OnCommandExecutionStateChanged, which serves both CANCEL tracking and DIAG output.
            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;            
        }

        private void TestSafeShutdown()
        {
            Console.WriteLine("Starting test of safe shutdown commands...");
            // The final background check and save runs first, then safe shutdown is started with a
            // null argument.
            Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
            Singleton<Project>.Instance.Server.StartSafeShutdown(null);
        }

        private void ViewShowfileXml()
        {
            // ViewXml declares no arguments, so the file name is taken raw from the rest of the
            // command line and combined with the current browse position.
            string showFile = Singleton<Interp>.Instance.RestOfLine();
            showFile = Path.Combine(m_browsePath.CurPos.FullName, showFile);
            Console.WriteLine("Decompressing and extracting files from \"{0}\"", showFile);
            ShowfileXmlExtractor extractor = new ShowfileXmlExtractor();
            extractor.Extract(showFile);
        }

        private void ClientCopy(UserArgumentValues args)
        {
            String source = "";
            String dest = "";

            args.GetValueForArgument("source", out source);
            args.GetValueForArgument("dest", out dest);

            Console.WriteLine("Copy {0} to {1}", source, dest);
            // Clients are resolved by the tags typed on the command line.
            ProxyClient c1 = Singleton<Project>.Instance.Server.Clients.GetClientByTag(source);
            ProxyClient c2 = Singleton<Project>.Instance.Server.Clients.GetClientByTag(dest);
            // GetClientByTag returns null for an unknown client name; both ends must resolve before
            // anything is copied.
            if (c1 == null || c2 == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<Project>.Instance.Server.CopyClients(c1, c2);
        }

        private void ToggleDiagFeedback()
        {
            diagFeedback = !diagFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagFeedback);
        }

        private void CancelCmd(UserArgumentValues args)
        {
            // The id is stored in the field before the cancel request, so later state changes for
            // that command are echoed even with DIAG off.
            args.GetInt32ValueForArgument("cmd id", out cancelCmdId);
            CancelRequestState res = Singleton<Project>.Instance.Server.CancelQueuedCommand(cancelCmdId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", res);
        }

        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // Checked before the diagFeedback test so cancel tracking prints whether or not
            // diagnostics are enabled.
            if (e.Data.Id == cancelCmdId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }
            if (!diagFeedback)
            {
                return;
            }
            // In DIAG mode only the CommandFinished state prints, followed by one line per element
            // of the command's Result.
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                foreach (var elem in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", elem);
                }
            }
        }

        private void ClearAll()
        {
            Singleton<Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        private void ShowInfo()
        {
            // Appends "(File does not exist)" when ProjectPathValid is false and an empty string
            // otherwise.
            Console.WriteLine(@"Current project path is {0} {1}", Singleton<Project>.Instance.Server.State.ProjectPath, Singleton<Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");  
            
            Singleton<Project>.Instance.Server.Clients.Dump();
        }

        private void CheckUnsaved()
        {
            Singleton<Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(UserArgumentValues args)
        {
            String fileName = "";
            args.GetValueForArgument("save file", out fileName);
            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // name bypasses the projects directory; "a.show" becomes UserProjectsDir plus
            // "a.show".
            fileName = Path.Combine(SystemFilePaths.UserProjectsDir, fileName);
            Console.WriteLine("About to save to {0}", fileName);
            Singleton<Project>.Instance.Server.UserSaveAll(fileName, "TERMINAL DIAGNOSTIC");
        }

        private void BackgroundSave()
        {
            // The feedback object carries both the progress callback and the completion event this
            // method waits on.
            ProgressFeedbackData state = new ProgressFeedbackData();

            state.Handler = OnBackgroundSaveProgress;

            Singleton<Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, state, true);

            // From here the console thread blocks on CompletionResetEvent with no timeout, so the
            // command returns only after the save signals it.
            Console.WriteLine("Waiting for command...");

            // Wait for the command to complete, then continue
            state.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(UserArgumentValues args)
        {
            String fileName = "";
            args.GetValueForArgument("load file", out fileName);
            // Same resolution as SaveAll: relative names are placed under the user projects
            // directory, and rooted names are used as given.
            fileName = Path.Combine(SystemFilePaths.UserProjectsDir, fileName);
            Console.WriteLine("About to load from {0}", fileName);
            Singleton<Project>.Instance.Server.UserLoadAll(fileName, "TERMINAL DIAGNOSTIC");
        }

        private void ListShowMetadata()
        {
            // Lists the directory at the inherited browse position, the same position ViewXml uses
            // to resolve file names.
            List<DirItem> items = FileSystemFuncs.GetDirContents(m_browsePath, null);
            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (var item in items)
            {
                // Metadata is read per item and stored back on the DirItem. Files then print the
                // mod time, template flag, product, model, sample rate and version fields, while
                // directories print only the template flag.
                item.ItemMetaData = metadataReader.GetMetadata(item);
                
                if(!item.IsDirectoryType)
                {
                    Console.WriteLine("File:{0}: Mod time:{1} Template:{2}", item.ItemName, item.ItemMetaData.ModTime, item.ItemMetaData.IsSystemTemplateItem);
                    Console.WriteLine("Info:{0}, {1}, {2}", item.ItemMetaData.Product, item.ItemMetaData.ModelStr, item.ItemMetaData.SampleRateStr);
                    Console.WriteLine("Vers:File:{0}, System:{1}", item.ItemMetaData.DataVersionInfo, item.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir:{0}: Template:{1}", item.ItemName, item.ItemMetaData.IsSystemTemplateItem);
                }
                Console.WriteLine();
            }
        }

        private void SetBackgroundInterval(UserArgumentValues args)
        {
            double interval = 0.0;
            // When GetDoubleValueForArgument returns false, nothing is changed and only the
            // current value is printed below.
            if (args.GetDoubleValueForArgument("interval", out interval))
            {
                // Inclusive range: 10 and 360 are accepted, while 9.5 or 400 get the message and
                // leave the interval unchanged.
                if (interval >= 10.0 && interval <= 360.0)
                {
                    Singleton<Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }

            // Printed in every case, so the user sees the interval in effect after a change, a
            // rejection or a plain query.
            Console.WriteLine("Current save interval set to: {0}s", Singleton<Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }

        private void OnBackgroundSaveProgress(object sender, EventArgs e)
        {
            // Progress events whose arguments are not IntValueEventArgs are ignored.
            IntValueEventArgs progress = e as IntValueEventArgs;
            if (progress != null)
            {
                Console.WriteLine("Progress is {0}", progress.IntValue);
            }
        }
    }
}
