using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Startup class that creates a project subsystem
    /// </summary>
    class VectorLayoutMethodTree : FileSystemDiags
    {
        #region Data

        private const string ProtocolNode = "PROJECTS";
        private const string LogName = "Projects system";

        private bool m_diag;
        /// <summary>
        /// -1 means no cancel has been requested yet, so the handler below matches no real command
        /// ID.
        /// </summary>
        private int m_theCmdId = -1;
        private readonly ProjectMetadataReader m_metaDataService = new ProjectMetadataReader();

        #endregion

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public VectorLayoutMethodTree()
            : base(SystemFilePaths.UserProjectsDir, ProtocolNode, LogName)
        {
            BuildCommands();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Build up the command interface
        /// </summary>
        private void BuildCommands()
        {
            // All commands live under the PROJECTS level of the terminal interpreter.
            CmdLevel projectsLevel = Singleton<Interp>.Instance.FindOrAddLevel(ProtocolNode, LogName);
            _ = projectsLevel.AddCmd(new Cmd("CLear", "Clear all Clients.", ClearAll));
            _ = projectsLevel.AddCmd(new Cmd("CHeck", "Check for unsaved changes.", CheckUnsaved));
            _ = projectsLevel.AddCmd(new Cmd("Save", "Save all Clients.", SaveAll,
                new MandatoryArgument("save file", "Save file")));
            _ = projectsLevel.AddCmd(new Cmd("Load", "Load all Clients.", LoadAll,
                new MandatoryArgument("load file", "Load file")));
            _ = projectsLevel.AddCmd(new Cmd("BGnd", "Queue a background save.", QueueBackgroundSave));
            _ = projectsLevel.AddCmd(new Cmd("Info", "Get project system current info.", ShowInfo));
            _ = projectsLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.", ToggleDiagnostics));
            _ = projectsLevel.AddCmd(new Cmd("ClientCopy", "Copy data from one client to another.", this.CopyClient,
                new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            _ = projectsLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.", this.CancelCommand,
                new MandatoryArgument("cmd id", "Command ID to cancel")));
            _ = projectsLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowFiles));
            _ = projectsLevel.AddCmd(new Cmd("SafeShutdown", "Test the server safe shutdown commands.", TestSafeShutdown));
            _ = projectsLevel.AddCmd(new Cmd("BackgroundInt", "Set the current interval in seconds between background save attempts.", SetBackgroundInterval,
                new OptionalArgument("interval", "Save interval in seconds, or blank to show current value")));
            // ViewXml is registered only in development mode.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                _ = projectsLevel.AddCmd(new Cmd("ViewXml", "<showfile.show> Extract and view showfile XML data.", this.ViewShowfileXml));
            }

            // Set up handlers
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += this.OnCommandExecutionStateChanged;
        }

        /// <summary>
        /// Perform a safe shutdown (test)
        /// </summary>
        private void TestSafeShutdown()
        {
            Console.WriteLine("Starting test of safe shutdown commands...");

            // The final background save runs before the shutdown starts, in the same order that a
            // real safe shutdown needs.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.StartSafeShutdown(null);
        }

        /// <summary>
        /// Extract and display the XML data of a show file
        /// </summary>
        private void ViewShowfileXml()
        {
            // Get the next token on the line - this should be a show file name...  
            string fileName = Singleton<Interp>.Instance.RestOfLine();

            // Ok, build a full path for this...
            string path = Path.Combine(m_browsePath.CurPos.FullName, fileName);

            // Now extract...
            Console.WriteLine("Decompressing and extracting files from \"{0}\"", path);

            ShowfileXmlExtractor extractor = new ShowfileXmlExtractor();

            extractor.Extract(path);
        }

        /// <summary>
        /// Copy data from one client to another
        /// </summary>
        /// <param name="args">the command line args</param>
        private void CopyClient(UserArgumentValues args)
        {
            string source = "";
            string dest = "";
            // The return values are ignored, so a missing argument leaves an empty name. The
            // lookup below then reports bad clients.
            _ = args.GetValueForArgument("source", out source);
            _ = args.GetValueForArgument("dest", out dest);

            Console.WriteLine("Copy {0} to {1}", source, dest);

            ProxyClient sourceClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.OrderMenu(source);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.OrderMenu(dest);
            // Nothing is copied unless both clients are found.
            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.SplitQueue(sourceClient, destClient);
        }

        /// <summary>
        /// Toggles a flag that makes the server print every feedback event to the server terminal
        /// </summary>
        private void ToggleDiagnostics()
        {
            m_diag = !m_diag;

            Console.WriteLine("Diagnostic feedback = " + m_diag.ToString());
        }

        /// <summary>
        /// Request cancellation of a queued command
        /// (don't wait for it to complete - it probably won't be done before this thread gets control back)
        /// </summary>
        /// <param name="args">commandline tokens</param>
        private void CancelCommand(UserArgumentValues args)
        {
            // The ID is kept in the field so that OnCommandExecutionStateChanged can report later
            // state changes for this command.
            _ = args.GetInt32ValueForArgument("cmd id", out m_theCmdId);

            CancelRequestState canceled = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelQueuedCommand(m_theCmdId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", canceled);
        }

        /// <summary>
        /// Handle the execution state changed event
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event</param>
        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // Only the most recent cancel target is tracked. A new CANCEL replaces it.
            if (e.Data.Id == m_theCmdId)
            {
                // The cancel return states will be reported in the finish cmd state...
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }

            // diagnostics feedback...
            if (m_diag == true)
            {
                // If this command is finished, print out all result data for analysis
                if (e.Data.State == CommandState.CommandFinished)
                {
                    Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                    foreach (WorkElementData data in e.Data.Result)
                    {
                        Console.WriteLine("Finished command data: {0}", data);
                    }
                }
            }
        }

        /// <summary>
        /// Clear all members
        /// </summary>
        private void ClearAll()
        {
            _ = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        /// <summary>
        /// Print the current projects directories
        /// </summary>
        private void ShowInfo()
        {
            // The suffix is shown only when the project file is missing.
            string projText = (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
            Console.WriteLine("Current project path is {0} {1}",
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,
                projText);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.BuildFile();
        }

        /// <summary>
        /// Check for any latent unsaved changes
        /// </summary>
        private void CheckUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        /// <summary>
        /// Save all clients to disk
        /// </summary>
        /// <param name="args">the command line</param>
        private void SaveAll(UserArgumentValues args)
        {
            string text = "";
            _ = args.GetValueForArgument("save file", out text);
            // Relative names are resolved under the user projects directory. Path.Combine returns
            // an absolute argument unchanged.
            text = Path.Combine(SystemFilePaths.UserProjectsDir, text);

            Console.WriteLine("About to save to {0}", text);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(text, "TERMINAL DIAGNOSTIC");
        }

        /// <summary>
        /// Queue a background save.
        /// </summary>
        private void QueueBackgroundSave()
        {
            var feedback = new ProgressFeedbackData
            {
                Handler = this.OnProgressChanged
            };

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedback, true);

            Console.WriteLine("Waiting for command...");

            // Blocks the terminal until the save signals completion. Progress is printed meanwhile
            // by OnProgressChanged.
            _ = feedback.CompletionResetEvent.WaitOne();

            Console.WriteLine("Background save finished!");
        }

        /// <summary>
        /// Load all the clients
        /// </summary>
        /// <param name="args">the command line</param>
        private void LoadAll(UserArgumentValues args)
        {
            string text = "";
            _ = args.GetValueForArgument("load file", out text);
            // Resolved the same way as for Save, so Save and Load with the same name use the same
            // file.
            text = Path.Combine(SystemFilePaths.UserProjectsDir, text);

            Console.WriteLine("About to load from {0}", text);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(text, "TERMINAL DIAGNOSTIC");
        }

        /// <summary>
        /// List items
        /// </summary>
        private void ListShowFiles()
        {
            List<DirItem> items = FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);

            foreach (DirItem item in items)
            {
                // The metadata is stored on the item, and the prints below read it from there.
                item.ItemMetaData = m_metaDataService.GetMetadata(item);

                if (!item.IsDirectoryType)
                {
                    Console.WriteLine("File:{0}: Mod time:{1} Template:{2}",
                        item.ItemName,
                        item.ItemMetaData.ModTime,
                        item.ItemMetaData.IsSystemTemplateItem);

                    Console.WriteLine("Info:{0}, {1}, {2}",
                        item.ItemMetaData.Product,
                        item.ItemMetaData.ModelStr,
                        item.ItemMetaData.SampleRateStr);

                    Console.WriteLine("Vers:File:{0}, System:{1}",
                        item.ItemMetaData.DataVersionInfo,
                        item.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir:{0}: Template:{1}",
                        item.ItemName,
                        item.ItemMetaData.IsSystemTemplateItem);
                }

                Console.WriteLine();
            }
        }

        /// <summary>
        /// Sets the background save interval
        /// </summary>
        /// <param name="args">the command arguments</param>
        private void SetBackgroundInterval(UserArgumentValues args)
        {
            double interval = 0.0;
            if (args.GetDoubleValueForArgument("interval", out interval))
            {
                // Accepts 10 to 360 inclusive, so 10 is accepted and 9.5 or 361 is rejected with a
                // message.
                if (interval >= 10.0 && interval <= 360.0)
                {
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }

            // Always printed, so a blank argument simply shows the current value.
            Console.WriteLine(
                "Current save interval set to: {0}s",
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Handler for receiving progress change event
        /// </summary>
        /// <param name="sender">the object that sent it</param>
        /// <param name="e">the progress data</param>
        private void OnProgressChanged(object sender, EventArgs e)
        {
            // Other event argument types are ignored silently.
            IntValueEventArgs progData = e as IntValueEventArgs;

            if (progData != null)
            {
                Console.WriteLine("Progress is {0}", progData.IntValue);
            }
        }

        #endregion
    }
}
