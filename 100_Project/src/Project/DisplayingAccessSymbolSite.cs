/*
 * Provides the PROJECTS level of the server's command terminal, plus a data contract resolver for
 * reading saved data whose type names carry either of two namespaces. The constructor passes the
 * user projects directory to the FileSystemDiags base, which supplies the inherited m_browsePath
 * used by the file-browsing commands. It then registers each command on the interpreter level and
 * subscribes to the server's command execution feedback. Handlers reach the shared server through
 * the Singleton of PRIRORA.ProjectLib.Project and print their results to the console. The
 * cancelRequestId field links CancelCommand to the feedback handler, which reports state changes
 * for the last ID the user asked to cancel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Maps four data contract names to fixed types while reading, so that each name resolves to
    /// one type whichever of the two namespaces it is tagged with; any other name goes to the
    /// default known-type resolver.
    /// </summary>
    class LegacyTypeResolver : DataContractResolver
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        /// <summary>
        /// Each branch accepts the same name under both namespaces, for example
        /// MasterFaderPathMemento tagged with the NetworkTypes namespace still resolves to the
        /// GraphicsAssignerLib type. Type.GetType with an assembly-qualified name returns null
        /// rather than throwing when the type cannot be found, so the caller then gets no type for
        /// that name.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // LayerMetadata, BankMetadata and SwapMetaData go the other way from the first case:
            // both namespaces resolve to types in NetworkTypes.
            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Unmatched names go to the default resolver, with null passed as its own fallback
            // resolver.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        /// <summary>
        /// Writing is left to the default resolver, so this class only changes how names are read
        /// back.
        /// </summary>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out System.Xml.XmlDictionaryString typeName, out System.Xml.XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }

    // high-level wrappers around persistent data support to play well with project loader/management system.
    // This brings the "commands" that people type via server code terminal in from the cold.

    class ProjectSystemCommands : FileSystemDiags
    {
        const string LevelName = "PROJECTS";
        const string LevelDescription = "Projects system";
        /// <summary>
        /// Toggled by DIAG; while false, the feedback handler prints only the cancel-tracking line.
        /// </summary>
        bool diagnosticFeedback;
        /// <summary>
        /// Holds -1 until CANCEL is used; afterwards the feedback handler compares every command's
        /// ID against it.
        /// </summary>
        int cancelRequestId = -1;
        /// <summary>
        /// Used by LSM to read metadata for each listed directory item.
        /// </summary>
        readonly ProjectMetadataReader metadataReader = new ProjectMetadataReader();

        public ProjectSystemCommands()
            : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
        {
            AddCommands();
        }

        private void AddCommands()
        {
            // Commands are added to the level found or created under LevelName, so they all appear
            // under PROJECTS.
            var level = Singleton<Interp>.Instance.FindOrAddLevel(LevelName, LevelDescription);

            level.AddCmd(new Cmd("CLear", "Clear all Clients.", ClearAll));
            level.AddCmd(new Cmd("CHeck", "Check for unsaved changes.", CheckForUnsaved));
            level.AddCmd(new Cmd("Save", "Save all Clients.", SaveAll, new MandatoryArgument("save file", "Save file")));
            level.AddCmd(new Cmd("Load", "Load all Clients.", LoadAll, new MandatoryArgument("load file", "Load file")));
            level.AddCmd(new Cmd("BGnd", "Queue a background save.", BackgroundSave));
            level.AddCmd(new Cmd("Info", "Get project system current info.", ShowInfo));
            level.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.", ToggleDiagnosticFeedback));
            level.AddCmd(new Cmd("ClientCopy", "Copy data from one client to another.", ClientCopy, new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            level.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.", CancelCommand, new MandatoryArgument("cmd id", "Command ID to cancel")));

            level.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowMetadata));
            level.AddCmd(new Cmd("SafeShutdown", "Test the server safe shutdown commands.", TestSafeShutdown));

            level.AddCmd(new Cmd("BackgroundInt", "Set the current interval in seconds between background save attempts.", SetBackgroundInterval, new OptionalArgument("interval", "Save interval in seconds, or blank to show current value")));

            // ViewXml is registered only when the process runs in development mode.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                level.AddCmd(new Cmd("ViewXml", "<showfile.show> Extract and view showfile XML data.", ViewXml));
            }

            // Every command state change reported by the server's feedback arrives in
            // OnCommandExecutionStateChanged for the lifetime of this object.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;
        }

        private void TestSafeShutdown()
        {
            Console.WriteLine("Starting test of safe shutdown commands...");
            // The final background check and save runs before safe shutdown is started, so pending
            // data is saved first.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.StartSafeShutdown(null);
        }

        // Extractor uses private APIs so do it down here...
        private void ViewXml()
        {
            // The whole rest of the command line is taken as the file name and resolved against
            // the current browse position, not the projects directory.
            string fileName = Singleton<Interp>.Instance.RestOfLine();
            string filePath = Path.Combine(m_browsePath.CurPos.FullName, fileName);
            Console.WriteLine("Decompressing and extracting files from \"{0}\"", filePath);

            ShowfileXmlExtractor extractor = new ShowfileXmlExtractor();

            extractor.Extract(filePath);
        }

        private void ClientCopy(UserArgumentValues args)
        {
            string source = "";
            string dest = "";

            args.GetValueForArgument("source", out source);
            args.GetValueForArgument("dest", out dest);

            Console.WriteLine("Copy {0} to {1}", source, dest);

            // Both clients are looked up by name; if either lookup yields null, nothing is copied.
            ProxyClient sourceClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.CleanProcess(source);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.CleanProcess(dest);

            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.FindDockingPane(sourceClient, destClient);
        }

        private void ToggleDiagnosticFeedback()
        {
            diagnosticFeedback = !diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagnosticFeedback);
        }

        private void CancelCommand(UserArgumentValues args)
        {
            // The ID is stored before the cancel request so that later state changes for that
            // command are printed by the feedback handler.
            args.GetInt32ValueForArgument("cmd id", out cancelRequestId);

            CancelRequestState result = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelQueuedCommand(cancelRequestId);

            Console.WriteLine("CancelCmd: cancel request result is {0}", result);
        }

        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs args)
        {
            // This check runs before the diagnostic toggle test, so cancel progress is printed
            // even with diagnostics off.
            if (args.Data.Id == cancelRequestId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", args.Data.State);
            }

            if (!diagnosticFeedback)
            {
                return;
            }

            // With diagnostics on, only finished commands are printed, followed by each element of
            // their result.
            if (args.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", args.Data.CommandDescription);

                foreach (WorkElementData element in args.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", element);
                }
            }
        }

        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        private void ShowInfo()
        {
            // A project path whose file does not exist is shown with a "(File does not exist)"
            // suffix.
            Console.WriteLine("Current project path is {0} {1}", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath, (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)"));
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.FindDockingPane();
        }

        private void CheckForUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(UserArgumentValues args)
        {
            string filePath = "";

            args.GetValueForArgument("save file", out filePath);
            // The argument is taken relative to the user projects directory; for example
            // "show1.show" becomes that directory plus "show1.show", while an absolute path
            // replaces it, as Path.Combine keeps the rooted second argument.
            filePath = Path.Combine(SystemFilePaths.UserProjectsDir, filePath);

            Console.WriteLine("About to save to {0}", filePath);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(filePath, "TERMINAL DIAGNOSTIC");
        }

        private void BackgroundSave()
        {
            // Progress reports go to OnProgress while the save runs.
            ProgressFeedbackData feedback = new ProgressFeedbackData { Handler = OnProgress };

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedback, true);

            Console.WriteLine("Waiting for command...");
            // Blocks the terminal thread until the save signals its completion event, so the
            // finished message is printed only after the save ends.
            feedback.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(UserArgumentValues args)
        {
            string filePath = "";

            args.GetValueForArgument("load file", out filePath);
            filePath = Path.Combine(SystemFilePaths.UserProjectsDir, filePath);

            Console.WriteLine("About to load from {0}", filePath);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(filePath, "TERMINAL DIAGNOSTIC");
        }

        private void ListShowMetadata()
        {
            // Lists the current browse position; each item's metadata is read and stored on the
            // item before printing file or directory details.
            List<DirItem> items = FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);

            foreach (DirItem item in items)
            {
                item.ItemMetaData = metadataReader.GetMetadata(item);

                if (!item.IsDirectoryType)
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

            // A blank or unparsable argument skips the update and only prints the current value.
            // Accepted values are 10 to 360 inclusive: 30 is applied, while 5 or 400 prints the
            // range message and leaves the interval unchanged.
            if (args.GetDoubleValueForArgument("interval", out interval))
            {
                if (interval >= 10.0 && interval <= 360.0)
                {
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }

            Console.WriteLine("Current save interval set to: {0}s", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }

        private void OnProgress(object sender, EventArgs args)
        {
            // Event arguments of any other type are ignored, so only integer progress values are
            // printed.
            IntValueEventArgs progress = args as IntValueEventArgs;

            if (progress != null)
            {
                Console.WriteLine("Progress is {0}", progress.IntValue);
            }
        }
    }

}
