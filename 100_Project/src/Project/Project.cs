/*
 * Keeps a queue of server commands that a single background thread runs one at a time, and tells
 * listeners when a command's status or the queue's contents change. It also maps a few serialized
 * data contract names to fixed types when data is read back, and registers a console command level
 * for driving the project server by hand. QueueCommand puts a command into CommandStore and pulses
 * its event. The runner thread takes commands from the head of the store, makes each one current,
 * forwards its status events while it executes, and clears it when it ends. TryCancelCommand looks
 * in the queue first and then at the current command.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Project.Commands;
    using PRIRORA.ProjectLib;
    using PRIRORA.TalbeVik.Platform.FileSystem;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    using AssignerLib = PRIRORA.AssignerLib;
    using CmdInterp = PRIRORA.CmdInterp;
    using PriroraDiags = PRIRORA.Severity.SeverityTraceSource;

    // This is the controller of a data manager of issued server commands,
    // both background on-going issued, and those requested by the user.
    //
    // It manages the storage of the commands, in the correct sequence as
    // issued, and the feedback to all clients of changes to the store.
    //
    // Finally it manages the issuing of the commands to a command runner
    // which waits for a command to execute until there is one in the store.
    internal class CommandQueue
    {
        /// <summary>
        /// Name given to the runner thread so it can be told apart from other threads.
        /// </summary>
        private const string ThreadName = "Project Server Q-Handler";

        // A thread whose job it is to wait for a command which has been
        // previously queued, and to run it when it's the next to execute in
        // the queue.
        private readonly Thread commandRunnerThread;

        /// <summary>
        /// This is a public delegate field, not an event. Every subscriber gets its own copy of the
        /// data. It is raised on the queueing caller's thread by QueueCommand and TryCancelCommand,
        /// and through OnCommandStatus while a command runs, so handlers can be called from more
        /// than one thread.
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> CommandStatusChanged;

        // The command currently being executed, regardless of the origin
        // of the command.
        private ServerCommand currentCommand = null;

        /// <summary>
        /// Pushes the queue contents to displays. The CommandInfo list built in
        /// CommandStore.OnContentsChanged reaches it through OnQueueContentsChanged.
        /// </summary>
        private readonly AssignerLib.AssignerFunction queueContentsFunction = new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>(
            "ShowfileCommandQueueContents",
            AssignerRegularity.WhenConnected,
            0,
            0,
            new ServerCommandInfoListValueEventArgs(),
            DisplayAs.ServerCommandInfoList);

        // Used to serialize access to the currently executing command.
        private readonly object currentCommandLock = new object();

        // Used to serialize commands waiting for execution.
        private readonly object queueLock = new object();

        // The actual command parameters store.
        private readonly CommandStore store = new CommandStore();

        /// <summary>
        /// The store's ContentsChanged is subscribed before the runner thread starts, so the first
        /// dequeue's contents update is not missed. IsBackground means this thread does not keep
        /// the process alive.
        /// </summary>
        public CommandQueue()
        {
            this.store.ContentsChanged += this.OnQueueContentsChanged;

            this.commandRunnerThread = new Thread(this.CommandRunner)
            {
                Name = ThreadName,
                IsBackground = true
            };

            this.commandRunnerThread.Start();
            ThreadManager.Add(this.commandRunnerThread);
        }

        private static readonly PriroraDiags Diags = new PriroraDiags("CommandQueue", SourceLevels.Error);

        /// <summary>
        /// atFront puts the command ahead of every waiting command, but never ahead of the one
        /// already running. Any failure is traced and rethrown wrapped in ProjectCommandException.
        /// The returned JobId is the key TryCancelCommand takes. The status event is raised while
        /// queueLock is held, so a slow handler also delays other queueing and cancelling.
        /// </summary>
        public int QueueCommand(ServerCommand command, bool atFront = false)
        {
            try
            {
                lock (this.queueLock)
                {   
                    // The reference is taken before the runner thread can dequeue the command. The
                    // event gets a copy made in RaiseCommandStatusChanged.
                    var data = command.CommandData;
                    this.store.Enqueue(command, atFront);
                    this.RaiseCommandStatusChanged(data);

                    CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command.ToString());
                }
            }
            catch (Exception e)
            {
                CommandQueue.Diags.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", e.ToString());

                // Something bad has happened. Convert the exception to a different type, so that
                // the context in which the exception occurred is clearer. 
                throw new ProjectCommandException("Cannot queue command.", e);
            }

            return command.JobId;
        }

        /// <summary>
        /// The delegate is copied to a local first, so a subscriber removed on another thread
        /// between the null check and the call cannot lead to calling null.
        /// </summary>
        private void RaiseCommandStatusChanged(ServerCommandData data)
        {
            var handler = this.CommandStatusChanged;
            if (handler != null)
            {
                handler(this,
                    new ServerCommandDataEventArgs(
                        new ServerCommandData(data)));
                        // Raises event, and passes a new copy of the data each item (avoids crazy issues with accidentally changing the values).
            }
        }

        /// <summary>
        /// Runs on the dedicated thread until shutdown begins. Shutdown is only checked between
        /// commands, and WaitForCommand waits with no timeout, so an idle runner stays blocked.
        /// Being a background thread, it does not hold up process exit.
        /// </summary>
        private void CommandRunner()
        {
            ThreadManager.Add((string)null);

            CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                ServerCommand command;

                try
                {
                    // Made current while the store is still locked, so TryCancelCommand finds
                    // the command either queued or running.
                    command = this.store.WaitForCommand(c => { lock (this.currentCommandLock) { this.currentCommand = c; } });
                    // Subscribing here sends the command's own status events through
                    // OnCommandStatus to CommandStatusChanged while it runs.
                    lock (this.currentCommandLock)
                    {
                        this.currentCommand = command;
                        this.currentCommand.CommandStatusHandler += this.OnCommandStatus;
                    }

                    // Execute runs on this thread, so the next queued command cannot start until
                    // this one returns or throws.
                    command.Execute();

                    CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command.ToString());
                }
                catch (Exception e)
                {
                    CommandQueue.Diags.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", e.ToString());

                    // When unhandled exceptions are set to end the process, the exception leaves
                    // the thread. Otherwise the finally block still runs and the loop goes on to
                    // wait for the next command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    continue;
                }
                finally
                {
                    // Clearing the current command means a later TryCancelCommand for this job id
                    // returns Rejected. Unsubscribing stops further status events from this
                    // command being forwarded.
                    lock (this.currentCommandLock)
                    {
                        if (this.currentCommand != null)
                        {
                            this.currentCommand.CommandStatusHandler -= this.OnCommandStatus;
                        }

                        this.currentCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// Each forwarded status is copied here and copied again in RaiseCommandStatusChanged, so a
        /// listener never holds the command's live data object.
        /// </summary>
        private void OnCommandStatus(object sender, ServerCommandDataEventArgs e)
        {
            this.RaiseCommandStatusChanged(new ServerCommandData(e.Data));
        }

        /// <summary>
        /// This is called from CommandStore.OnContentsChanged while the store's syncRoot is held,
        /// so sending to displays happens inside that lock.
        /// </summary>
        private void OnQueueContentsChanged(object sender, ServerCommandInfoListValueEventArgs e)
        {
            this.queueContentsFunction.SendToDisplays(e);
        }

        /// <summary>
        /// Example: job 7 still waiting is taken out of the store, marked RemovedFromQueue,
        /// announced and answered Finished, and it never executes. If job 7 is running, the answer
        /// comes from its RequestCancel. If it is neither waiting nor running, an error is traced
        /// and Rejected returned.
        /// </summary>
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            // First attempt to remove the command while it's still queued. 
            lock (this.queueLock)
            {
                // Remove raises a contents update even when no job matched.
                ServerCommand removed = this.store.Remove(jobId);
                if (removed != null)
                {
                    removed.CommandData.State = CommandState.RemovedFromQueue;
                    this.RaiseCommandStatusChanged(removed.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            // Second, attempt to cancel the currently executing command, if this
            // is that command.
            lock (this.currentCommandLock)
            {
                // The check and the RequestCancel call both happen under currentCommandLock, so
                // the runner's finally block cannot clear the command between them.
                if (this.currentCommand != null && this.currentCommand.JobId == jobId)
                {
                    return this.currentCommand.RequestCancel();
                }

                CommandQueue.Diags.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "TryCancelCommand: Error, could not find a command with ID {0}",
                    jobId);

                return CancelRequestState.Rejected;
            }
        }

        /// <summary>
        /// Holds waiting commands in order, under its own lock, and wakes the runner through an
        /// auto-reset event. Each change publishes a fresh snapshot of the contents while the lock
        /// is still held.
        /// </summary>
        private class CommandStore
        {
            // Used to serialize access to the store.
            private readonly object syncRoot = new object();
            /// <summary>
            /// Set after every enqueue; it releases one wait and then resets itself. Example: two
            /// commands enqueued before the runner waits leave it signaled once. The runner takes
            /// the first and then the second without waiting. On the third call the wait returns at
            /// once, Dequeue finds the list empty, and it waits again.
            /// </summary>
            private readonly AutoResetEvent commandAvailable = new AutoResetEvent(false);

            // The queued commands
            private readonly List<ServerCommand> commands = new List<ServerCommand>();

            public CommandStore()
            {
            }

            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

            /// <summary>
            /// Front insertion always uses index 0. If A and then B are queued at the front, B runs
            /// before A. The event is set after the lock is released.
            /// </summary>
            public void Enqueue(ServerCommand command, bool atFront = false)
            {
                lock (this.syncRoot)
                {
                    CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                    if (atFront)
                    {
                        this.commands.Insert(0, command);
                    }
                    else
                    {
                        this.commands.Add(command);
                    }

                    this.OnContentsChanged();
                }

                this.commandAvailable.Set();
            }

            /// <summary>
            /// Every caller holds syncRoot. It builds a trace string of one "id:type" line per
            /// waiting command, in queue order, and a matching CommandInfo list for subscribers.
            /// Exceptions from building or from subscribers are traced and swallowed, so a failing
            /// display cannot break enqueue, dequeue or removal.
            /// </summary>
            private void OnContentsChanged()
            {
                try
                {
                    var queue = this.commands.Select(node => node.CommandData).ToList();

                    string contents = string.Empty;
                    queue.ForEach(data => contents += data.Id.ToString() + ":" + data.CmdType + "\n");
                    CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}", contents);

                    var newList = queue.Select(command => new CommandInfo(command.Id, command.CmdType)).ToList();
                    this.ContentsChanged?.Invoke(this,
                        new ServerCommandInfoListValueEventArgs(
                        newList));
                }
                catch (Exception e)
                {
                    CommandQueue.Diags.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", e.ToString());
                }
            }

            /// <summary>
            /// Only the first command with the matching JobId is removed. With no match,
            /// FirstOrDefault gives null, List.Remove finds nothing, and null is returned.
            /// </summary>
            public ServerCommand Remove(int jobId)
            {
                lock (this.syncRoot)
                {
                    var item = this.commands.FirstOrDefault(command => command.JobId == jobId);
                    ServerCommand rc = this.commands.Remove(item) ? item : null;

                    this.OnContentsChanged();
                    return rc;
                }
            }

            /// <summary>
            /// Matches on the exact runtime type, so commands of derived types stay queued. Returns
            /// the removed commands in queue order, or an empty list. The contents update is raised
            /// either way.
            /// </summary>
            public List<ServerCommand> RemoveAll(Type commandType)
            {
                lock (this.syncRoot)
                {
                    List<ServerCommand> cmds = this.commands.Where(command => command.GetType() == commandType).ToList();

                    if (cmds.Count > 0)
                    {
                        this.commands.RemoveAll(command => command.GetType() == commandType);
                    }

                    this.OnContentsChanged();
                    return cmds;
                }
            }

            /// <summary>
            /// Blocks until a command is available. The callback runs inside the store lock, as
            /// Dequeue shows.
            /// </summary>
            public ServerCommand WaitForCommand(Action<ServerCommand> dequeued)
            {
                ServerCommand fcd;

                do
                {
                    fcd = this.Dequeue(dequeued);
                    if (fcd == null)
                    {
                        this.commandAvailable.WaitOne();
                    }
                } 
                while (fcd == null);

                return fcd;
            }

            /// <summary>
            /// Takes the head of the list, publishes the new contents, and runs the callback while
            /// syncRoot is still held. Because Remove needs the same lock, no cancel can slip
            /// between taking the command out and the callback making it current.
            /// </summary>
            private ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                lock (this.syncRoot)
                {
                    CommandQueue.Diags.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");

                    if (this.commands.Count > 0)
                    {
                        ServerCommand cmd = this.commands[0];
                        this.commands.RemoveAt(0);
                        this.OnContentsChanged();
                        dequeued(cmd);

                        return cmd;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A DataContractSerializer resolver used when reading. Four contract names, each under either
    /// of two namespaces, map to fixed assembly-qualified types, and every other name goes to the
    /// serializer's known-type resolver. Type.GetType with a string returns null when the type or
    /// assembly cannot be loaded.
    /// </summary>
    internal class LegacyDataContractResolver : System.Runtime.Serialization.DataContractResolver
    {
        public LegacyDataContractResolver()
        {
        }

        private static readonly PriroraDiags Diags = new PriroraDiags("DataResolver", SourceLevels.Warning);

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, System.Runtime.Serialization.DataContractResolver knownTypeResolver)
        {
            // Both namespace alternatives lead to the same type, so data written under either one
            // reads into a single type.
            if ((typeName == "MasterFaderPathMemento"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "MasterFaderPathMemento"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                LegacyDataContractResolver.Diags.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                // This name resolves into the GraphicsAssignerLib type in the GraphicsAssigner
                // assembly. The other three resolve into NetworkTypes.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "LayerMetadata"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "LayerMetadata"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                LegacyDataContractResolver.Diags.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "BankMetadata"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "BankMetadata"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                LegacyDataContractResolver.Diags.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "SwapMetaData"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeName == "SwapMetaData"
                    && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                LegacyDataContractResolver.Diags.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Every name not matched above is resolved the serializer's default way.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, System.Runtime.Serialization.DataContractResolver knownTypeResolver, out System.Xml.XmlDictionaryString typeName, out System.Xml.XmlDictionaryString typeNamespace)
        {
            // Writing is not remapped: types go out under the names the known-type resolver gives
            // them, so the mapping above only affects reading.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }

    /// <summary>
    /// Adds the PROJECTS console level, whose commands call the project server through
    /// Singleton&lt;Project&gt;.Instance.Server. That server must exist when this object is built,
    /// because AddCommands subscribes to its feedback. The base class gets UserProjectsDir, and its
    /// m_browsePath is the directory that ViewXml and ListShowfiles work in.
    /// </summary>
    internal class ProjectsDiags : FileSystemDiags
    {
        private const string LevelName = "PROJECTS";
        private const string LevelDescription = "Projects system";

        /// <summary>
        /// Off at start and flipped by DIAG. It only gates the printing of finished commands and
        /// their results.
        /// </summary>
        private bool diagnosticFeedback = false;
        /// <summary>
        /// -1 until CANCEL is used. It is kept so that later state changes for that job id are
        /// printed after the cancel request returns.
        /// </summary>
        private int cancelCommandId = -1;

        private readonly ProjectMetadataReader metadataReader = new ProjectMetadataReader();

        public ProjectsDiags()
            : base(SystemFilePaths.UserProjectsDir, LevelName, LevelDescription)
        {
            this.AddCommands();
        }

        private void AddCommands()
        {
            // Reuses an existing level of the same name if there is one, so its commands are added
            // to that level.
            CmdInterp.CmdLevel level = Singleton<CmdInterp.Interp>.Instance.FindOrAddLevel(ProjectsDiags.LevelName, ProjectsDiags.LevelDescription);

            level.AddCmd(
                new CmdInterp.Cmd(
                    "CLear",
                    "Clear all Clients.",
                    this.ClearAll));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "CHeck",
                    "Check for unsaved changes.",
                    this.CheckForUnsaved));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "Save",
                    "Save all Clients.",
                    this.SaveAll,
                    new CmdInterp.Argument[] {
                        new CmdInterp.MandatoryArgument(
                            "save file",
                            "Save file")}));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "Load",
                    "Load all Clients.",
                    this.LoadAll,
                    new CmdInterp.Argument[] {
                        new CmdInterp.MandatoryArgument(
                            "load file",
                            "Load file")}));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "BGnd",
                    "Queue a background save.",
                    this.BackgroundSave));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "Info",
                    "Get project system current info.",
                    this.ShowInfo));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "DIAG",
                    "Toggle command diagnostic feedback.",
                    this.ToggleDiagnosticFeedback));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "ClientCopy", 
                    "Copy data from one client to another.",
                    this.ClientCopy,
                    new CmdInterp.Argument[] {
                        new CmdInterp.MandatoryArgument(
                            "source",
                            "source client"),
                        new CmdInterp.MandatoryArgument(
                            "dest",
                            "dest client")}));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "CANCEL",
                    "Try to cancel a command in the queue.",
                    this.CancelCommand,
                    new CmdInterp.Argument[] {
                        new CmdInterp.MandatoryArgument(
                            "cmd id",
                            "Command ID to cancel")}));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "LSM",
                    "List show files and directories, with any found metadata.",
                    this.ListShowfiles));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "SafeShutdown",
                    "Test the server safe shutdown commands.",
                    this.TestSafeShutdown));

            level.AddCmd(
                new CmdInterp.Cmd(
                    "BackgroundInt",
                    "Set the current interval in seconds between background save attempts.",
                    this.SetBackgroundInterval,
                    new CmdInterp.Argument[] {
                        new CmdInterp.OptionalArgument(
                            "interval",
                            "Save interval in seconds, or blank to show current value")}));

            // ViewXml is only registered in development mode, so in other modes the command does
            // not exist.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                level.AddCmd(
                    new CmdInterp.Cmd(
                        "ViewXml",
                        "<showfile.show> Extract and view showfile XML data.",
                        this.ViewXml));
            }

            // From here, every command state change reported by the server's feedback goes through
            // OnCommandExecutionStateChanged.
            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += this.OnCommandExecutionStateChanged;
        }

        private void TestSafeShutdown()
        {
            Console.WriteLine("Starting test of safe shutdown commands...");
            // The final background check and save runs first, and only then is the safe shutdown
            // started, with a null argument.
            Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
            Singleton<Project>.Instance.Server.StartSafeShutdown(null);
        }

        private void ViewXml()
        {
            // The file name is the rest of the input line, not a declared argument. It is combined
            // with the current browse position, not with UserProjectsDir as Save and Load do.
            string fileName = Singleton<CmdInterp.Interp>.Instance.RestOfLine();
            string fullName = Path.Combine(this.m_browsePath.CurPos.FullName, fileName);

            Console.WriteLine("Decompressing and extracting files from \"{0}\"", fullName);

            var extractor = new ShowfileXmlExtractor();
            extractor.Extract(fullName);
        }

        private void ClientCopy(CmdInterp.UserArgumentValues args)
        {
            string sourceName = "";
            string destName = "";
            args.GetValueForArgument("source", out sourceName);
            args.GetValueForArgument("dest", out destName);

            Console.WriteLine("Copy {0} to {1}", sourceName, destName);

            // Both names go through CleanNetwork. If either lookup gives null, nothing is copied.
            ProxyClient sourceClient = Singleton<Project>.Instance.Server.Clients.CleanNetwork(sourceName);
            ProxyClient destClient = Singleton<Project>.Instance.Server.Clients.CleanNetwork(destName);

            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<Project>.Instance.Server.FormatActivator(sourceClient, destClient);
        }

        private void ToggleDiagnosticFeedback()
        {
            this.diagnosticFeedback = !this.diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + this.diagnosticFeedback.ToString());
        }

        private void CancelCommand(CmdInterp.UserArgumentValues args)
        {
            // Kept in the field so OnCommandExecutionStateChanged can pick out this job's later
            // states.
            args.GetInt32ValueForArgument("cmd id", out this.cancelCommandId);
            CancelRequestState crs = Singleton<Project>.Instance.Server.CancelQueuedCommand(this.cancelCommandId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", crs.ToString());
        }

        private void OnCommandExecutionStateChanged(object sender, ServerCommandDataEventArgs e)
        {
            // Printed whatever diagnosticFeedback is, so a cancelled job can always be followed.
            if (e.Data.Id == this.cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }

            if (!this.diagnosticFeedback)
            {
                return;
            }

            // Only finished commands are printed, each with its result items one per line.
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription);

                foreach (var dr in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", dr.ToString());
                }
            }
        }

        private void ClearAll()
        {
            Singleton<Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        private void ShowInfo()
        {
            Console.WriteLine("Current project path is {0} {1}",
                Singleton<Project>.Instance.Server.State.ProjectPath,
                Singleton<Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");

            Singleton<Project>.Instance.Server.Clients.ConnectConfig();
        }

        private void CheckForUnsaved()
        {
            Singleton<Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll(CmdInterp.UserArgumentValues args)
        {
            string fileName = "";
            args.GetValueForArgument("save file", out fileName);

            // Path.Combine returns the second part unchanged when it is rooted. So a relative name
            // lands under UserProjectsDir and an absolute path is used as given. LoadAll does the
            // same.
            fileName = Path.Combine(SystemFilePaths.UserProjectsDir, fileName);
            Console.WriteLine("About to save to {0}", fileName);

            Singleton<Project>.Instance.Server.UserSaveAll(fileName, "TERMINAL DIAGNOSTIC");
        }

        /// <summary>
        /// Blocks the console until the save signals CompletionResetEvent. Progress reaches the
        /// console through OnProgress in the meantime.
        /// </summary>
        private void BackgroundSave()
        {
            var feedback = new ProgressFeedbackData();

            feedback.Handler += this.OnProgress;

            Singleton<Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedback, true);

            Console.WriteLine("Waiting for command...");
            feedback.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll(CmdInterp.UserArgumentValues args)
        {
            string fileName = "";
            args.GetValueForArgument("load file", out fileName);

            fileName = Path.Combine(SystemFilePaths.UserProjectsDir, fileName);
            Console.WriteLine("About to load from {0}", fileName);

            Singleton<Project>.Instance.Server.UserLoadAll(fileName, "TERMINAL DIAGNOSTIC");
        }

        private void ListShowfiles()
        {
            // Lists the base class's current browse directory. Each item's metadata is read and
            // stored on the item before it is printed.
            List<DirItem> items = FileSystemFuncs.GetDirContents(this.m_browsePath, null);
            Console.WriteLine("In directory: {0}", this.m_browsePath.CurPos);

            foreach (DirItem item in items)
            {
                item.ItemMetaData = this.metadataReader.GetMetadata(item);

                if (item.IsDirectoryType == false)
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

        private void SetBackgroundInterval(CmdInterp.UserArgumentValues args)
        {
            double interval = 0;

            if (args.GetDoubleValueForArgument("interval", out interval))
            {
                // Both bounds are included. 5 is refused with a message, while 10 and 360 are
                // accepted. When the method reports no value, the setting is left alone and only
                // the current value is printed.
                if (interval >= 10 && interval <= 360)
                {
                    Singleton<Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }

            Console.WriteLine("Current save interval set to: {0}s", Singleton<Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }

        /// <summary>
        /// Only IntValueEventArgs carry a progress value. Other event types are ignored.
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
