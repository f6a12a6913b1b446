/*
 * Adds a console command level named PROJECTS to the shared Interp singleton and binds each
 * command to a handler that forwards to the Server of the Project singleton. The commands cover
 * clear, unsaved check, save, load, background save, info, client copy, cancel, metadata listing,
 * a safe-shutdown test and the background save interval, plus an XML viewer in development mode.
 * Save and load names are resolved against the user projects directory before the server is
 * called. The class also listens to the server's command feedback: it prints the state of a
 * command the user asked to cancel and, while DIAG is on, the results of each finished command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.NetworkTypes;

namespace Project
{
    using PRIRORA.ProjectLib;

    internal class ConfigSetDriveConverter : FileSystemDiags
    {
        #region constructor

        /// <summary>
        /// The base receives the user projects directory and the same level names that
        /// CreateCmdInterpLocal registers.
        /// </summary>
        public ConfigSetDriveConverter() : base(SystemFilePaths.UserProjectsDir,
                                                ConfigSetDriveConverter.PERMANENTS_FILE_SYSTEM_NAME,
                                                ConfigSetDriveConverter.PERMANENTS_FILE_SYSTEM_FRIENDLY_NAME)
        {
            CreateCmdInterpLocal();
        }

        #endregion constructor

        #region Private methods

        #region CmdInterp items

        private void CreateCmdInterpLocal()
        {

            CmdLevel configLevel = Singleton<Interp>.Instance.FindOrAddLevel(PERMANENTS_FILE_SYSTEM_NAME,
                PERMANENTS_FILE_SYSTEM_FRIENDLY_NAME);

            configLevel.AddCmd(new Cmd("CLear", "Clear all Clients.",
                new CmdDelegate(ServerClearAll)));

            configLevel.AddCmd(new Cmd("CHeck", "Check for unsaved changes.",
                new CmdDelegate(ServerCheckForUnsaved)));

            // The mandatory argument names here must match the keys the handlers read with
            // GetValueForArgument ("save file", "load file"), or the handler gets no value.
            configLevel.AddCmd(new Cmd("Save", "Save all Clients.",
                new CmdArgsDelegate(ServerSaveAll),
                new MandatoryArgument("save file", "Save file")));

            configLevel.AddCmd(new Cmd("Load", "Load all Clients.",
                new CmdArgsDelegate(ServerLoadAll),
                new MandatoryArgument("load file", "Load file")));

            configLevel.AddCmd(new Cmd("BGnd", "Queue a background save.",
                new CmdDelegate(ServerBackgroundSaveAll)));

            configLevel.AddCmd(new Cmd("Info", "Get project system current info.",
                new CmdDelegate(ServerInfo)));

            configLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.",
                                       new CmdDelegate(TestCmdHandling)));

            // "source" and "dest" are the keys ServerClientCopy reads back.
            configLevel.AddCmd(new Cmd("ClientCopy", "Copy data from one client to another.",
                                       new CmdArgsDelegate(ServerClientCopy),
                                       new MandatoryArgument("source", "source client"),
                                       new MandatoryArgument("dest", "dest client")));

            configLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.",
                                       new CmdArgsDelegate(ServerCancelCmd),
                                       new MandatoryArgument("cmd id", "Command ID to cancel")));

            configLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.",
                                       new CmdDelegate(ServerListMetadata)));

            configLevel.AddCmd(new Cmd("SafeShutdown", "Test the server safe shutdown commands.",
                                        new CmdDelegate(ServerTestSafeShutdown)));

            // Optional, so the command can also be run bare to print the current interval.
            configLevel.AddCmd(new Cmd("BackgroundInt", "Set the current interval in seconds between background save attempts.",
                                        new CmdArgsDelegate(ServerBackgroundSaveInterval),
                                        new OptionalArgument("interval", "Save interval in seconds, or blank to show current value")));

            // ViewXml is registered only in development mode. It reads its argument itself from
            // the rest of the line, so it uses CmdDelegate with no declared argument.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                configLevel.AddCmd(new Cmd("ViewXml", "<showfile.show> Extract and view showfile XML data.",
                                           new CmdDelegate(ServerViewShowXML)));
            }

            // Lets ListenCommandFeedback see every execution-state change. This requires the
            // Project singleton's Server to exist when the converter is constructed.
            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += ListenCommandFeedback;

        }

        #endregion CmdInterp items

        #endregion Private methods

        #region Callbacks
        private void ServerTestSafeShutdown()
        {
            Console.WriteLine("Starting test of safe shutdown commands...");
            // The final background check and save is called directly first. The safe shutdown is
            // then queued at the front, with no feedback handler.
            Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
            Singleton<Project>.Instance.Server.StartSafeShutdown();
        }

        private void ServerViewShowXML()
        {
            var showfilePath = Singleton<Interp>.Instance.RestOfLine();
            // A relative name is combined with the current browse position, while Path.Combine
            // returns an absolute name unchanged.
            var decompFilePath = Path.Combine(m_browsePath.CurPos.FullName, showfilePath);
            Console.WriteLine("Decompressing and extracting files from \"{0}\"", decompFilePath);
            var xmlExtractor = new ShowfileXmlExtractor();
            xmlExtractor.Extract(decompFilePath);
        }

        private void ServerClientCopy(UserArgumentValues valueNVPs)
        {

            string stringSrcName = "";
            string stringDestName = "";

            valueNVPs.GetValueForArgument("source", out stringSrcName);
            valueNVPs.GetValueForArgument("dest", out stringDestName);

            Console.WriteLine("Copy {0} to {1}", stringSrcName, stringDestName);
            ProxyClient clientToCopyFrom = Singleton<Project>.Instance.Server.Clients.GetClient(stringSrcName);
            ProxyClient clientToCopyTo = Singleton<Project>.Instance.Server.Clients.GetClient(stringDestName);
            // If either lookup yields null, the copy is abandoned before anything is queued.
            if (clientToCopyFrom == null || clientToCopyTo == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<Project>.Instance.Server.CopyClients(clientToCopyFrom, clientToCopyTo);
        }
        private void TestCmdHandling()
        {
            // Off at start; each DIAG call flips it.
            m_OutputCmdFeedback = !m_OutputCmdFeedback;
            Console.WriteLine("Diagnostic feedback = " + m_OutputCmdFeedback);
        }

        private void ServerCancelCmd(UserArgumentValues valueNVPs)
        {
            // The id is kept in m_cmdToCancelId, so ListenCommandFeedback goes on reporting that
            // command's later state changes after the cancel request.
            valueNVPs.GetInt32ValueForArgument("cmd id", out m_cmdToCancelId);
            CancelRequestState state = Singleton<Project>.Instance.Server.CancelQueuedCommand(m_cmdToCancelId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", state);
        }

        private void ListenCommandFeedback(object sender, ServerCommandDataEventArgs e)
        {
            // Reported whatever the DIAG setting is.
            if (e.Data.Id == m_cmdToCancelId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }

            if (m_OutputCmdFeedback)
            {
                // With DIAG on, only finished commands are printed, followed by each element of
                // their result.
                if (e.Data.State == CommandState.CommandFinished)
                {
                    Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);

                    foreach (WorkElementData policyData in e.Data.Result)
                    {
                        Console.WriteLine("Finished command data: {0}", policyData);
                    }
                }
            }
        }
        private void ServerClearAll()
        {
            Singleton<Project>.Instance.Server.UserClearAll();
        }

        private void ServerInfo()
        {
            // The suffix is empty when ProjectPathValid is true; otherwise it notes that the file
            // does not exist.
            Console.WriteLine("Current project path is {0} {1}",
                Singleton<Project>.Instance.Server.State.ProjectPath,
                Singleton<Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
            Singleton<Project>.Instance.Server.Clients.InfoDump();
        }

        private void ServerCheckForUnsaved()
        {
            Singleton<Project>.Instance.Server.CheckForUnsaved();
        }

        private void ServerSaveAll(UserArgumentValues valueNVPs)
        {
            string saveFileName = "";

            valueNVPs.GetValueForArgument("save file", out saveFileName);
            // Places the name under the user projects directory, so "show1.zip" becomes that
            // directory plus show1.zip. An absolute name replaces the directory, because
            // Path.Combine keeps it. A missing subdirectory makes UserSaveAll throw.
            saveFileName = Path.Combine(SystemFilePaths.UserProjectsDir, saveFileName);
            Console.WriteLine("About to save to {0}", saveFileName);
            Singleton<Project>.Instance.Server.UserSaveAll(saveFileName, "TERMINAL DIAGNOSTIC");
        }

        private void ServerBackgroundSaveAll()
        {
            // BTDelegate prints integer progress while the save runs.
            ProgressFeedbackData pfb = new ProgressFeedbackData { Handler = BTDelegate };
            // Queued at the front with normal thread priority, so it runs before commands already
            // waiting.
            Singleton<Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, pfb, addToFrontOfQueue: true);

            Console.WriteLine("Waiting for command...");
            // Blocks the console, with no timeout, until the command's completion event is set.
            pfb.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void ServerLoadAll(UserArgumentValues valueNVPs)
        {
            string loadFileName = "";
            valueNVPs.GetValueForArgument("load file", out loadFileName);
            // Resolved like the save name. UserLoadAll throws if the resulting file does not
            // exist, and then nothing is queued.
            loadFileName = Path.Combine(SystemFilePaths.UserProjectsDir, loadFileName);
            Console.WriteLine("About to load from {0}", loadFileName);
            Singleton<Project>.Instance.Server.UserLoadAll(loadFileName, originInfoStr: "TERMINAL DIAGNOSTIC");
        }

        private void ServerListMetadata()
        {
            // Lists the current browse position and reads metadata for each item before printing.
            // Files show time, model and version fields, while directories show only the template
            // flag.
            var list = FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (DirItem item in list)
            {
                item.ItemMetaData = m_filter.GetMetadata(item);
                if (item.IsDirectoryType == false)
                {
                    Console.WriteLine("File:{0}: Mod time:{1} Template:{2}",
                        item.ItemName, item.ItemMetaData.ModTime, item.ItemMetaData.IsSystemTemplateItem);
                    Console.WriteLine("Info:{0}, {1}, {2}",
                        item.ItemMetaData.Product, item.ItemMetaData.ModelStr,
                        item.ItemMetaData.SampleRateStr);
                    Console.WriteLine("Vers:File:{0}, System:{1}",
                        item.ItemMetaData.DataVersionInfo, item.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir:{0}: Template:{1}",
                        item.ItemName, item.ItemMetaData.IsSystemTemplateItem);
                }
                Console.WriteLine();
            }
        }

        private void ServerBackgroundSaveInterval(UserArgumentValues valueNVPs)
        {
            double interval = 0;
            // When GetDoubleValueForArgument returns false, nothing is changed and only the
            // current value is printed.
            if (valueNVPs.GetDoubleValueForArgument("interval", out interval))
            {
                // The accepted range is 10 to 360 seconds inclusive. For example, 10 and 360 are
                // set, while 9.5 or 400 get a message and leave the interval unchanged.
                if (interval >= 10 &&
                    interval <= 360)
                {
                    Singleton<Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }

            // Printed in every case, whether the value was changed, rejected or not given.
            Console.WriteLine("Current save interval set to: {0}s", Singleton<Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }

        private void BTDelegate(object send, EventArgs baton)
        {
            // Only IntValueEventArgs carry progress; any other EventArgs is ignored.
            IntValueEventArgs ie = baton as IntValueEventArgs;
            if (ie != null)
            {
                Console.WriteLine("Progress is {0}", ie.IntValue);
            }
        }
        #endregion Callbacks

        #region Non - LITTLE STUFFS
        /// <summary>
        /// Supplies the metadata that LSM prints for each item.
        /// </summary>
        private readonly ProjectMetadataReader m_filter = new ProjectMetadataReader();
        private const string PERMANENTS_FILE_SYSTEM_NAME = "PROJECTS";
        private const string PERMANENTS_FILE_SYSTEM_FRIENDLY_NAME = "Projects system";

        private bool m_OutputCmdFeedback = false;
        /// <summary>
        /// Stays -1 until a CANCEL command stores an id; ListenCommandFeedback compares every
        /// event's id against it.
        /// </summary>
        private int m_cmdToCancelId = -1;
        #endregion

    }
}
