/*
 * Connects a project subsystem to the command interpreter, the data contract serializer and disk
 * events. AspectOptionsActivityService is a DataContractResolver: when reading, it maps four XML
 * type names under either of two namespaces to fixed CLR types and hands every other name to the
 * resolver it is given. OptionsServiceActivityService registers console commands under the
 * PROJECTS level, and each command forwards to the project server singleton. It also shares the
 * last cancel id and a diagnostics flag with its command-state handler. StoreTypeActivityService
 * creates and deletes a flag file under a lock, and IconOptionsActivityService posts status
 * messages as disks come and go, remembering whether the disk holding the current project path was
 * removed.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using PRIRORA.Severity;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik.FileSystem;
using System.IO;

namespace Project
{
    /// <summary>
    /// This class resolves type names for data contract serialization using solutions similar to those proposed by MSDN
    /// </summary>
    class AspectOptionsActivityService : DataContractResolver
    {
        /// <summary>
        /// Created at SourceLevels.Warning, while the resolve messages in ResolveName are raised at
        /// Information, a lower severity than that level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        public AspectOptionsActivityService()
        {
        }

        /// <summary>
        /// Given an xsi:type name/namespace pair and the preferred type known by the client/server, return the CLR type to deserialize into.
        /// </summary>
        /// <param name="typeName">The XML name stored as xsi:type in the data.</param>
        /// <param name="typeNamespace">The XML namespace stored as xmlns:xsi in the data.</param>
        /// <param name="declaredType">The preferred type known to by the service or client.</param>
        /// <param name="knownTypeResolver">An optional resolver used by the service or client.</param>
        /// <returns>The CLR Type associated with this xsi:type name/namespace pair or null if nothing is found.</returns>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // Each branch accepts the type name under either namespace, so data written under
            // either one deserializes to the same CLR type. For example, "LayerMetadata" in the
            // GraphicsAssignerLib namespace still resolves to PRIRORA.NetworkTypes.LayerMetadata.
            // Only MasterFaderPathMemento maps into GraphicsAssignerLib; the other three map into
            // NetworkTypes.
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                // Type.GetType with an assembly-qualified name returns null instead of throwing
                // when the type cannot be found, and the serializer then receives that null.
                return System.Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // Any name not matched above goes to the supplied known-type resolver, with null as
            // its own nested resolver, so it does its default lookup rather than calling back into
            // this class.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        /// <summary>
        /// Given a CLR type returns the xsi:type and xmlns:xsi to be put into the serialized data
        /// </summary>
        /// <param name="type">The CLR type to translate to and XML name/namespace pair.</param>
        /// <param name="declaredType">The preferred type known to by the service or client.</param>
        /// <param name="knownTypeResolver">An optional resolver used by the service or client.</param>
        /// <param name="typeName">The XML type name for this type.</param>
        /// <param name="typeNamespace">The XML namespace for this type.</param>
        /// <returns>The xsi:type name, the xmlns:xsi and whether this mapping is defined in this system</returns>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Writing is never remapped: types are serialized under the names the default resolver
            // gives them, and only reading is redirected by ResolveName.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }

    /// <summary>
    /// Project options service class that handles the project system.
    /// Note it is coupled to the commands / options service in the interpreter.
    /// </summary>
    class OptionsServiceActivityService : FileSystemDiags
    {
        private const string levelName = "PROJECTS";
        private const string levelDescription = "Projects system";
        private bool diagnosticFeedback = false;
        /// <summary>
        /// Starts at -1 and is overwritten by CANCEL; OnCommandStateChanged compares incoming
        /// command ids against it to report on the command the user asked to cancel.
        /// </summary>
        private int cancelCommandId = -1;
        /// <summary>
        /// Used only by the LSM listing to read metadata for each file entry.
        /// </summary>
        private PRIRORA.ProjectLib.ProjectMetadataReader metadataReader = new PRIRORA.ProjectLib.ProjectMetadataReader();

        /// <summary>
        /// The base receives the user projects directory and the same level name and description.
        /// AddCommands runs here, so the commands and the state-change subscription exist as soon
        /// as an instance is built.
        /// </summary>
        public OptionsServiceActivityService()
            : base(SystemFilePaths.UserProjectsDir, levelName, levelDescription)
        {
            AddCommands();
        }

        /// <summary>
        /// Insert the menu commands.
        /// </summary>
        private void AddCommands()
        {
            // FindOrAddLevel reuses an existing level of this name, so these commands join it
            // instead of creating a duplicate.
            CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel(levelName, levelDescription);

            cmdLevel.AddCmd(new Cmd("CLEAR", "Clear all Clients", ClearAll));
            cmdLevel.AddCmd(new Cmd("CHECK", "Check for unsaved changes", CheckUnsaved));
            // Each argument name given to MandatoryArgument is the key the handler later passes to
            // GetValueForArgument, so the two strings must stay identical.
            cmdLevel.AddCmd(new Cmd("SAVE", "Save all Clients", SaveAll,
                new MandatoryArgument("save file", "Save file")));
            cmdLevel.AddCmd(new Cmd("LOAD", "Load all Clients", LoadAll,
                new MandatoryArgument("load file", "Load file")));
            cmdLevel.AddCmd(new Cmd("BGND", "Queue a background save", BackgroundSave));
            cmdLevel.AddCmd(new Cmd("INFO", "Get project system current info", ShowInfo));
            cmdLevel.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback", ToggleDiagnostics));
            cmdLevel.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another", CopyClient,
                new MandatoryArgument("source", "source client"),
                new MandatoryArgument("dest", "dest client") ));
            cmdLevel.AddCmd(new Cmd("CANCEL", "Try to cancel a command", CancelCommand,
                new MandatoryArgument("cmd id", "Command ID to cancel") ));
            cmdLevel.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowFiles));

            // Subscribe to command finished event
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandStateChanged;
        }

        private void CopyClient(UserArgumentValues args)
        {
            string sourceClient = "";
            string destClient = "";

            // Both names come from the mandatory "source" and "dest" arguments and default to
            // empty strings if no value is written.
            args.GetValueForArgument("source", out sourceClient);
            args.GetValueForArgument("dest", out destClient);

            Console.WriteLine("Copy {0} to {1}", sourceClient, destClient);

            // Each client name is resolved through Clients.PublishDialog. If either lookup returns
            // null, the copy is abandoned before UpdateEmulator is called.
            ProxyClient source = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.PublishDialog(sourceClient);
            ProxyClient dest = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.PublishDialog(destClient);

            if (source == null || dest == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UpdateEmulator(source, dest);
        }

        private void ToggleDiagnostics()
        {
            // Only flips the flag. OnCommandStateChanged reads it on every event to decide whether
            // to print finished commands.
            diagnosticFeedback = !diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + diagnosticFeedback);
        }

        private void CancelCommand(UserArgumentValues args)
        {
            // The id is stored in the field, not a local, so later state-change events for that
            // command are echoed after the request result is printed.
            args.GetInt32ValueForArgument("cmd id", out cancelCommandId);

            CancelRequestState result = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelCommand(cancelCommandId);

            Console.WriteLine("CancelCmd: cancel request result is {0}", result);
        }

        private void OnCommandStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // This check runs before the diagnostics flag is tested, so cancel-state messages
            // print even when diagnostic feedback is off.
            if (e.Data.Id == cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }

            if (!diagnosticFeedback)
                return;

            // Only events in the CommandFinished state print their description and each
            // WorkElementData in the result; other states are ignored.
            if (e.Data.State == CommandState.CommandFinished)
            {
                // Write out command finished
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);
                foreach (WorkElementData elementData in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", elementData);
                }
            }

        }

        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll();
        }

        private void ShowInfo()
        {
            // The suffix is empty when the path is valid, so "(File does not exist)" appears only
            // for a missing project file.
            Console.WriteLine("Current project path is {0} {1}", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RemoveAspect();
        }

        private void CheckUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(UserArgumentValues args)
        {
            string file = "";
            // The name is then joined to the user projects directory. Path.Combine returns the
            // second part unchanged when it is rooted, so "show1" becomes the projects directory
            // plus "show1", while an absolute path is used as given.
            args.GetValueForArgument("save file", out file);

            // Add current projects path
            file = System.IO.Path.Combine(SystemFilePaths.UserProjectsDir, file);

            Console.WriteLine("About to save to {0}", file);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(file);
        }

        private void BackgroundSave()
        {
            // The handler object carries both the progress callback and the completion event that
            // the wait below depends on.
            ProgressFeedbackData handler = new ProgressFeedbackData();
            handler.Handler = OnProgress;
            // The save runs in the background at normal thread priority, with progress reported
            // through OnProgress.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, handler, true);
            Console.WriteLine("Waiting for command...");
            // Blocks the interpreter's calling thread until the save signals completion, so the
            // command does not return while the save is running.
            handler.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(UserArgumentValues args)
        {
            string loadFile = "";
            // Joined the same way as in SaveAll: a relative name lands under the user projects
            // directory, and a rooted path is kept as given.
            args.GetValueForArgument("load file", out loadFile);

            // Add current projects path if not already there.
            loadFile = System.IO.Path.Combine(SystemFilePaths.UserProjectsDir, loadFile);

            Console.WriteLine("About to load from {0}", loadFile);
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(loadFile);
        }

        private void ListShowFiles()
        {
            // Lists the inherited browse position with no filter argument. Directories print only
            // their name, and each file also prints its metadata.
            List<PRIRORA.NetworkTypes.DirItem> items = FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);

            foreach (DirItem item in items)
            {
                if (!item.IsDirectoryType)
                {
                    // The metadata is stored on the DirItem before printing, so every line below
                    // reads the same fetched object.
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
            // Only IntValueEventArgs carry a progress value; any other event type passed to the
            // handler is ignored.
            IntValueEventArgs ipValue = e as IntValueEventArgs;
            if (ipValue != null)
            {
                Console.WriteLine("Progress is {0}", ipValue.IntValue);
            }
        }
    }

    /// <summary>
    /// This class provides some nice checking stuff for an OS flag file.
    /// </summary>
    class StoreTypeActivityService
    {
        /// <summary>
        /// The lock belongs to the instance, so it serializes create and delete calls only when
        /// they go through the same object.
        /// </summary>
        private readonly object syncLock = new object();
        private const int bufferSize = 4096;

        public StoreTypeActivityService()
        {
        }

        /// <summary>
        /// Both methods send their exceptions here at Error level instead of letting them reach the
        /// caller.
        /// </summary>
        private static readonly SeverityTraceSource trace =
          new SeverityTraceSource("FlagFile", SourceLevels.Warning);

        public void LoadActivity(string path)
        {
            try
            {
                lock (syncLock)
                {
                    // OpenOrCreate creates the flag file if it is absent and leaves an existing
                    // one in place, and FileShare.None holds it exclusively while it is open.
                    using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, bufferSize, FileOptions.None))
                    {
                        // Flush(true) also asks the operating system to write its buffers to disk,
                        // so the flag file's existence is stored on disk before the stream is
                        // closed.
                        fs.Flush(true);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", path, e);
            }
        }

        public void IncreaseAction(string path)
        {
            try
            {
                lock (syncLock)
                {
                    // A missing file is not an error; the call simply returns.
                    if (!File.Exists(path))
                        return;

                    // FileOptions.DeleteOnClose removes the file when the stream is disposed,
                    // which is why the using block has an empty body.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, bufferSize, FileOptions.DeleteOnClose))
                    { }
                }
            }
            catch (Exception e)
            {
                // A failure, such as another process holding the file open, is logged and
                // swallowed, so the caller cannot tell whether the file was removed.
                trace.TraceEvent(TraceEventType.Error, 0, "DeleteFlagfile exception {0}", e);
            }
        }
    }

    /// <summary>
    /// This class handles a USB mst disk.
    /// </summary>
    class IconOptionsActivityService
    {
        /// <summary>
        /// Set when the disk holding the current project path is removed. It suppresses repeated
        /// warnings and is cleared when that disk returns with the project file present.
        /// </summary>
        private bool showDiskRemoved;

        /// <summary>
        /// Hook up the event handler.
        /// </summary>
        public IconOptionsActivityService()
        {
            // Both handlers attach to the same DiskMgr instance, one for added disks and one for
            // removed disks.
            DiskManager diskMgr = FileSystemFuncs.DiskMgr;
            diskMgr.DiskAddHandler += OnDiskAdded;

            diskMgr = FileSystemFuncs.DiskMgr;
            diskMgr.DiskRemHandler += OnDiskRemoved;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

        /// <summary>
        /// Handler for a new USB disk.
        /// </summary>
        private void OnDiskAdded(string drive)
        {
            // The status text uses the drive's user-facing name from DiskMgr instead of the raw
            // drive string passed to the handler.
            var letter = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + letter + " has been added";

            // The flag is cleared only if the project path starts with the added drive and the
            // project file exists again. Re-inserting a disk without the file leaves the warning
            // state set.
            if (showDiskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
            {
                showDiskRemoved = false;
            }

            // The "added" status message is sent for every disk, whether or not it holds the
            // project.
            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
        }

        /// <summary>
        /// Handler for USB disk removed.
        /// </summary>
        private void OnDiskRemoved(string drive)
        {
            var letter = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + letter + " has been removed";
            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));

            // StartsWith is a plain prefix test on the project path. The warning is raised only on
            // the first removal until OnDiskAdded clears the flag.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && !showDiskRemoved)
            {
                showDiskRemoved = true;
                trace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.",
                    MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
            }
        }
    }

    enum XmlFileOptionsActivityService
    {
        MasterFaderPathMemento,
        LayerMetadata
    }
}
