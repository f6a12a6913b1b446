/*
 * Tracks the progress of server commands and turns it into GUI events and status displays.
 * BuilderService is a snapshot of one command's state, and TreeNodeList and DatabaseEventArgs
 * carry it to subscribers. NetworkTree takes command, path and save-status changes under one lock
 * and updates a single shared ProjectStatusEventArgs, which it pushes to two display collections.
 * It also opens, updates and closes one modal dialog, and raises tree, popup and current-command
 * events. TemplateScope listens to those server events and enables the sync assigner function only
 * when a mirror client is registered and no sync command is executing.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a command.
    /// This class is used by the ProjectServer to output the status of the commands
    /// </summary>
    public class BuilderService
    {
        /// <summary>
        /// Starts with empty Result and TargetClientDetails lists, so Equals (via Result.Count) and
        /// CleanTextFile can run on a new instance without null checks.
        /// </summary>
        public BuilderService()
        {
            this.Result = new List<WorkElementData>();
            this.TargetClientDetails = new List<ProxyClientDetails>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="src">Object to copy</param>
        public BuilderService(BuilderService src)
        {
            // Copies every property, but Result and TargetClientDetails are list references, so
            // the copy and the source share the same list objects and changes through one show in
            // the other.
            this.Id = src.Id;
            this.CommandDescription = src.CommandDescription;
            this.LastMessage = src.LastMessage;
            this.ErrorMessage = src.ErrorMessage;
            this.State = src.State;
            this.ExecPhase = src.ExecPhase;
            this.ExecStatus = src.ExecStatus;
            this.CommandType = src.CommandType;
            this.CompletionPercent = src.CompletionPercent;
            this.Result = src.Result;
            this.TargetClientDetails = src.TargetClientDetails;
            this.NeedsModalDialog = src.NeedsModalDialog;
            this.NeedsStatusBarIndicator = src.NeedsStatusBarIndicator;
        }

        /// <summary>
        /// Gets or sets the id of this command.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the command description.
        /// The command object must set this field to a string appropriate for identification in the PCmds tree
        /// </summary>
        public string CommandDescription { get; set; }

        /// <summary>
        /// Gets or sets the last message.
        /// Set by the Executer objects whenever they have a new message for the PCmds tree
        /// </summary>
        public string LastMessage { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// Set by the Executer objects whenever they have a error message for the PCmds tree
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public TemplateSettings State { get; set; }

        /// <summary>
        /// Gets or sets the exec phase.
        /// </summary>
        public ImageType ExecPhase { get; set; }

        /// <summary>
        /// Gets or sets the exec status.
        /// </summary>
        public ConfigCollection ExecStatus { get; set; }

        /// <summary>
        /// Gets or sets the type of the command.
        /// Only to tell them apart in the GUI.
        /// </summary>
        public Type CommandType { get; set; }

        /// <summary>
        /// Gets or sets the completion percent.
        /// </summary>
        public int CompletionPercent { get; set; }

        /// <summary>
        /// The private setter means only constructors of this class can replace the list, while
        /// callers can still add to or clear its contents.
        /// </summary>
        public List<WorkElementData> Result { get; private set; }

        /// <summary>
        /// Gets or sets the target clients.
        /// </summary>
        /// <value>The target clients.</value>
        public List<ProxyClientDetails> TargetClientDetails { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Project.BuilderService"/> needs a modal dialog.
        /// </summary>
        public bool NeedsModalDialog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this command needs a status bar indicator or not.
        /// </summary>
        public bool NeedsStatusBarIndicator { get; set; } 

        /// <summary>
        /// Projects the target clients to their MacAddress values and drops duplicates, for example
        /// two clients sharing one address yield a single entry. TargetClientDetails must be
        /// non-null, because it is publicly settable and nothing here checks it.
        /// </summary>
        public List<string> CleanTextFile()
        {
            return this.TargetClientDetails.Select(x => x.MacAddress).Distinct().ToList();
        }

        /// <summary>
        /// Gives a one-line summary for trace output. The {6}% placeholder prints CompletionPercent
        /// followed by a percent sign, as in "45%".
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                    "Id={0} Type={1} Desc={2} State={3} ExecPhase={4} ExecStatus={5} {6}% msg='{7}'", 
                    Id, CommandType, CommandDescription, State, ExecPhase, ExecStatus, CompletionPercent, LastMessage);
        }

        /// <summary>
        /// Field-by-field comparison behind Equals. Result is compared only by Count, and
        /// TargetClientDetails, NeedsModalDialog and NeedsStatusBarIndicator are not compared at
        /// all, so two commands that differ only in those count as equal.
        /// </summary>
        private bool UnregisterProcess(BuilderService other)
        {
            return this.Id == other.Id && string.Equals(this.CommandDescription, other.CommandDescription) && string.Equals(this.LastMessage, other.LastMessage) && string.Equals(this.ErrorMessage, other.ErrorMessage) && this.State == other.State && this.ExecPhase == other.ExecPhase && this.ExecStatus == other.ExecStatus && this.CommandType == other.CommandType && this.CompletionPercent == other.CompletionPercent && this.Result.Count == other.Result.Count;
        }

        #region Object overrides
        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The order matters: null is rejected first, then the same reference short-circuits to
            // true, and only an object of exactly the same runtime type is cast and compared, so a
            // subclass instance never equals a base instance.
            return !ReferenceEquals(null, obj) && 
                (ReferenceEquals(this, obj) || (obj.GetType() == this.GetType() && 
                this.UnregisterProcess((BuilderService)obj)));
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply-by-397 wrap on overflow instead of throwing,
            // even in a checked build.
            unchecked 
            {
                // Uses the same fields as Equals, except Result, which is left out so that equal
                // objects always get equal hashes. Example: Id 1 with a null description gives
                // 1*397 ^ 0 = 397 after the second step.
                int result = this.Id;
                result = (result * 397) ^ (this.CommandDescription != null ? this.CommandDescription.GetHashCode() : 0);
                result = (result * 397) ^ (this.LastMessage != null ? this.LastMessage.GetHashCode() : 0);
                result = (result * 397) ^ (this.ErrorMessage != null ? this.ErrorMessage.GetHashCode() : 0);
                // The three enum values are folded in by their integer value.
                result = (result * 397) ^ (int)this.State;
                result = (result * 397) ^ (int)this.ExecPhase;
                result = (result * 397) ^ (int)this.ExecStatus;
                result = (result * 397) ^ (this.CommandType != null ? this.CommandType.GetHashCode() : 0);
                result = (result * 397) ^ this.CompletionPercent;
                return result;
            }
        }
        #endregion
    }

    /// <summary>
    /// Event-args wrapper that carries one BuilderService to tree-update subscribers. Data is fixed
    /// at construction and its ToString is delegated.
    /// </summary>
    public class TreeNodeList : EventArgs
    {
        public TreeNodeList(BuilderService d)
        {
            this.Data = d;
        }

        public BuilderService Data { get; private set; } 

        public override string ToString()
        {
            return this.Data.ToString();
        }
    }

    /// <summary>
    /// Adds popup information to the command snapshot. NetworkTree sets ShowPopup when any
    /// modal-dialog command is still open and always passes an empty message.
    /// </summary>
    public class DatabaseEventArgs : TreeNodeList
    {
        public DatabaseEventArgs(BuilderService d, bool p, string m)
            : base(d)
        {
            this.ShowPopup = p;
            this.PopupMessage = m;
        }

        public bool ShowPopup { get; private set; }

        public string PopupMessage { get; private set; }

        public override string ToString()
        {
            // Appends the popup fields directly after the command text, with no separator.
            return base.ToString() + string.Format("popup={0} popMsg={1}", this.ShowPopup, this.PopupMessage);
        }
    }

    /// <summary>
    /// This class is used by the ProjectServer to output a tree of commands being executed with their status
    /// </summary>
    public class NetworkTree
    {
        /// <summary>
        /// One static trace source shared by all NetworkTree instances, filtered at Error level, so
        /// the Verbose call in DisableNode is only written if the level is changed.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource(
            "CommandFeedback", 
            System.Diagnostics.SourceLevels.Error, 
            true, 
            false);

        /// <summary>
        /// Serialises every change to _statusBarStatus and the modal-dialog bookkeeping across the
        /// three public handlers, which may be called from different threads.
        /// </summary>
        private readonly object _statusBarLock = new object();

        /// <summary>
        /// Holds the last current-command kind that was raised, starting at None, so
        /// OnCurrentCommandChange fires only when the kind actually changes.
        /// </summary>
        private readonly ServerCommandStateEventArgs _oldServerCommandState = new ServerCommandStateEventArgs() { Command = CurrentCommand.None };

        /// <summary>
        /// Id of the one shared modal dialog. It is non-null only while a dialog is open, and it is
        /// used to update or close that dialog.
        /// </summary>
        private Guid? _loadModalGuid;

        private readonly ClientCollection _databaseSaveStatusCollection;

        private readonly ClientCollection _databaseConfigPath;

        /// <summary>
        /// This one status object is both given to the collections at construction and resent after
        /// each change, so every update mutates it in place rather than replacing it.
        /// </summary>
        private readonly ProjectStatusEventArgs _statusBarStatus = new ProjectStatusEventArgs(string.Empty, SaveStatus.FailedToSave);

        /// <summary>
        /// Ids of modal-dialog commands that have started but not yet completed or aborted. It
        /// being non-empty decides whether the dialog stays open.
        /// </summary>
        private readonly HashSet<int> _commandsWithModalDialogOpen = new HashSet<int>();

        public EventHandler<DatabaseEventArgs> DatabaseCommandStatusBarsChange;

        public EventHandler<TreeNodeList> OnTreeUpdate;

        public EventHandler<ServerCommandStateEventArgs> OnCurrentCommandChange;

        public NetworkTree()
        {
            // Both collections use the same status object, so a single SendToDisplays pair reports
            // path and save state together.
            this._databaseSaveStatusCollection = new ClientCollection("Project Server Status", AssignerRegularity.Slowest, 0, 0, this._statusBarStatus);
            this._databaseConfigPath = new ClientCollection("Project Server Current Path", AssignerRegularity.Slowest, 0, 0, this._statusBarStatus);
        }

        /// <summary>
        /// Entry point for a command status change. Under the lock it raises the tree update with a
        /// new wrapper, then handles the modal dialog, then the current-command event, then the
        /// status bar. An exception from any step or subscriber is logged, and the steps after it
        /// are skipped.
        /// </summary>
        public void DisableNode(object sender, TreeNodeList e)
        {
            try
            {
                NetworkTree.SeverityTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 
                    0, 
                    "OnCommandStatusChange: called with command {0}", 
                    e.Data);
                lock (this._statusBarLock)
                {
                    this.ExtractToolbar(new TreeNodeList(e.Data));
                    this.ChangeMethod(e.Data);
                    this.FindDockingPane(e.Data);
                    this.CleanTextFile(e.Data);
                }
            }
            catch (Exception exception)
            {
                NetworkTree.SeverityTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 
                    0, 
                    "OnCommandStatusChange: exception: {0}", 
                    exception);
            }
        }

        /// <summary>
        /// Only commands flagged NeedsModalDialog affect the dialog. Started adds the id and
        /// Completed or Aborted removes it; other states leave the set unchanged but still refresh
        /// the dialog.
        /// </summary>
        private void ChangeMethod(BuilderService cmd)
        {
            if (!cmd.NeedsModalDialog)
            {
                return;
            }

            if (cmd.State == TemplateSettings.Started)
            {
                this._commandsWithModalDialogOpen.Add(cmd.Id);
            }
            else if (cmd.State == TemplateSettings.Completed || cmd.State == TemplateSettings.Aborted)
            {
                this._commandsWithModalDialogOpen.Remove(cmd.Id);
            }

            // Open reflects every tracked command, not just this one. Example: with ids 3 and 5
            // started, completing 3 leaves open true, so the dialog stays.
            var open = this._commandsWithModalDialogOpen.Any();

            var eventArgs = new DatabaseEventArgs(cmd, open, string.Empty);

            // Subscribers are told about the popup state before the dialog itself is created,
            // updated or closed.
            this.DisconnectBookmark(eventArgs);

            if (open)
            {
                if (this._loadModalGuid.HasValue)
                {
                    // Updates the existing dialog with this command's progress as a fraction, for
                    // example CompletionPercent 45 becomes 0.45f.
                    Singleton<ClientResolver>.Instance.MdManager.UncheckAddin(this._loadModalGuid.Value, cmd.CompletionPercent / 100.0f, cmd.LastMessage);
                }
                else
                {
                    // The title is built from the command kind's enum name, for example "Showfile
                    // Saving", and the dialog receives the command's distinct client MacAddress
                    // values.
                    var showFileCommand = "Showfile " + this.IncreasePane(cmd);
                    this._loadModalGuid = Singleton<ClientResolver>.Instance.MdManager.ToggleConnection(new RequestData(DialogType.SingleFileBrowse, showFileCommand, cmd.LastMessage, cmd.CleanTextFile()));
                }
            }
            else
            {
                if (this._loadModalGuid.HasValue)
                {
                    // Once no tracked command remains, closes the dialog and clears the id, so the
                    // next started command opens a fresh one.
                    Singleton<ClientResolver>.Instance.MdManager.IncreasePane(this._loadModalGuid.Value);
                    this._loadModalGuid = null;
                }
            }
        }

        /// <summary>
        /// Started and Aborted are ignored, so only intermediate states and Completed can change
        /// the current command. Completed maps to None and clears it.
        /// </summary>
        private void FindDockingPane(BuilderService cmd)
        {
            if (cmd.State == TemplateSettings.Started || cmd.State == TemplateSettings.Aborted)
            {
                return;
            }

            var currentCmd = this.UncheckAddin(cmd);

            if (currentCmd != this._oldServerCommandState.Command)
            {
                // Mutates the stored state before raising, so later comparisons use the new kind.
                // Subscribers receive a new args object built from it.
                this._oldServerCommandState.Command = currentCmd;
                this.OrderTreeNode(new ServerCommandStateEventArgs(this._oldServerCommandState));
            }
        }

        /// <summary>
        /// Applies the same state filter as FindDockingPane and then decides whether the status bar
        /// flashes.
        /// </summary>
        private void CleanTextFile(BuilderService cmd)
        {
            if (cmd.State == TemplateSettings.Started || cmd.State == TemplateSettings.Aborted)
            {
                return;
            }

            var currentCmd = this.UncheckAddin(cmd);
            bool cmdInProgress = currentCmd != CurrentCommand.None;
            // Flashing needs both an in-progress kind and the command's own flag, so for example a
            // Completed command always turns it off.
            bool showFlash = cmdInProgress && cmd.NeedsStatusBarIndicator;
            // Status is resent only when the flash flag or the current command kind differs from
            // the status last sent.
            if ((this._statusBarStatus.SaveOrLoadInProgress != showFlash) || (currentCmd != this._statusBarStatus.Command))
            {
                this._statusBarStatus.SaveOrLoadInProgress = showFlash;
                this._statusBarStatus.Command = currentCmd;
                this.ToggleConnection(this._statusBarStatus);
            }
        }

        /// <summary>
        /// Project path change handler. It takes the same lock as the command handler because it
        /// mutates the same shared status object, and it resends only when the path differs.
        /// </summary>
        public void UnregisterProcess(object sender, TextValueEventArgs e)
        {
            try
            {
                lock (this._statusBarLock)
                {
                    if (this._statusBarStatus.CurrentPath != e.TxtValue)
                    {
                        this._statusBarStatus.CurrentPath = e.TxtValue;
                        this.ToggleConnection(this._statusBarStatus);
                    }
                }
            }
            catch (Exception statusException)
            {
                NetworkTree.SeverityTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 
                    0, 
                    "OnProjectPathChange: exception: {0}", 
                    statusException);
            }
        }

        /// <summary>
        /// Save-status change handler. Same lock and resend-on-change rule as the path handler, so
        /// unchanged values cause no display traffic.
        /// </summary>
        public void Exit(object sender, ComponentLoader e)
        {
            try
            {
                lock (this._statusBarLock)
                {
                    if (this._statusBarStatus.CurrentSaveStatus != e.CurrentSaveStatus)
                    {
                        this._statusBarStatus.CurrentSaveStatus = e.CurrentSaveStatus;
                        this.ToggleConnection(this._statusBarStatus);
                    }
                }
            }
            catch (Exception exception)
            {
                NetworkTree.SeverityTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 
                    0, 
                    "OnSavedStatusChange: exception: {0}", 
                    exception);
            }
        }

        private void ToggleConnection(ProjectStatusEventArgs updateStatusBarStatus)
        {
            // Send the current save status and current path to all connected displays
            this._databaseSaveStatusCollection.SendToDisplays(updateStatusBarStatus);
            this._databaseConfigPath.SendToDisplays(updateStatusBarStatus);
        }

        /// <summary>
        /// Started, Completed and Aborted all count as no current command. Any other state maps the
        /// command's type to a kind.
        /// </summary>
        private CurrentCommand UncheckAddin(BuilderService cmd)
        {
            return (cmd.State == TemplateSettings.Completed || cmd.State == TemplateSettings.Started || cmd.State == TemplateSettings.Aborted) ? CurrentCommand.None : this.IncreasePane(cmd);
        }

        /// <summary>
        /// Maps the command's runtime type to a command kind by exact type match. Several types can
        /// share one kind, for example three types map to Saving.
        /// </summary>
        private CurrentCommand IncreasePane(BuilderService cmd)
        {
            if (cmd.CommandType == typeof(FunctionStack))
            {
                return CurrentCommand.Generating;
            }

            if (cmd.CommandType == typeof(OptionsOptions) ||
                 cmd.CommandType == typeof(PageLoader) ||
                 cmd.CommandType == typeof(ActivityEventArgs))
            {
                return CurrentCommand.Saving;
            }

            if (cmd.CommandType == typeof(BookmarkStack) || cmd.CommandType == typeof(DatabaseToken))
            {
                return CurrentCommand.V2Loading;
            }

            if (cmd.CommandType == typeof(DeviceStream))
            {
                return CurrentCommand.Restoring;
            }

            // An unmatched or null CommandType is logged as an error and reported as
            // UnknownCommand, which still counts as in progress for the status bar.
            NetworkTree.SeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCommandType: Unknown command type {0}", cmd.CommandType);
            return CurrentCommand.UnknownCommand;
        }

        /// <summary>
        /// Called when we have new items in the Command Tree (PCmds)
        /// </summary>
        /// <param name="e">Event args containing the updated command and whether or not we need a popup window telling the
        /// user to wait</param>
        private void DisconnectBookmark(DatabaseEventArgs e)
        {
            // The delegate is read into a local once, so the null check and the call use the same
            // value even if the field is reassigned in between.
            EventHandler<DatabaseEventArgs> handler1 = this.DatabaseCommandStatusBarsChange;
            if (handler1 != null)
            {
                handler1.Invoke(
                    this, 
                    e);
            }
        }

        /// <summary>
        /// Raises OnTreeUpdate with the same local-copy pattern as the other raisers.
        /// </summary>
        private void ExtractToolbar(TreeNodeList e)
        {
            EventHandler<TreeNodeList> handler = this.OnTreeUpdate;
            if (handler != null)
            {
                handler.Invoke(this, e);
            }
        }

        /// <summary>
        /// Raises OnCurrentCommandChange with the same local-copy pattern.
        /// </summary>
        private void OrderTreeNode(ServerCommandStateEventArgs serverCommandState)
        {
            EventHandler<ServerCommandStateEventArgs> handler = this.OnCurrentCommandChange;
            if (handler != null)
            {
                handler.Invoke(this, serverCommandState);
            }
        }
    }

    /// <summary>
    /// Holds one state value, which starts as Stable until a caller sets it.
    /// </summary>
    public class BitmapList
    {
        public BitmapList()
        {
            this.State = ActivityResolver.Stable;
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public ActivityResolver State { get; set; }
    }

    /// <summary>
    /// Event args carrying a state value that cannot change after construction.
    /// </summary>
    public class ToolboxStream : EventArgs
    {
        public ToolboxStream(ActivityResolver state)
        {
            this.State = state;
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public ActivityResolver State { get; private set; }
    }

    /// <summary>
    /// Keeps the remote sync assigner function's validity in step with server events. Command
    /// events recompute whether mirror clients are connected, and tree updates track whether a sync
    /// command is running.
    /// </summary>
    public class TemplateScope
    {
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource(
                    "RemoteSyncStatusHandler",
                    System.Diagnostics.SourceLevels.Warning,
                    true,
                    false);

        /// <summary>
        /// Owns the sync assigner function and the two flags that decide its validity.
        /// </summary>
        private readonly ConfigQueue _syncRemoteConfigQueue = new ConfigQueue();

        public TemplateScope()
        {
            // Any of these three server events triggers a recount of registered mirror clients.
            // The handler ignores the event arguments.
            Singleton<ClientResolver>.Instance.Server.DisableNode.DatabaseCommandStatusBarsChange += this.DetachMenu;
            Singleton<ClientResolver>.Instance.Server.DisableNode.OnCurrentCommandChange += this.DetachMenu;
            Singleton<ClientResolver>.Instance.Server.DisableNode.DatabaseUserDataAvailableChange += this.DetachMenu;
            Singleton<ClientResolver>.Instance.Server.CloseConfig.OnTreeUpdate += this.SearchServer;
        }

        private void DetachMenu(object sender, RegistryHelper e)
        {
            this._syncRemoteConfigQueue.CloseConfig();
        }

        /// <summary>
        /// Reacts only to commands of type ActivityEventArgs. Executing or Waiting count as a sync
        /// in progress, and every other state clears it.
        /// </summary>
        private void SearchServer(object sender, TreeNodeList e)
        {
            if (e.Data.CommandType == typeof(ActivityEventArgs))
            {
                bool syncInProgress = e.Data.State == TemplateSettings.Executing || e.Data.State == TemplateSettings.Waiting;
                // Writes only on a change, because each write re-evaluates and resends the
                // function's validity.
                if (syncInProgress != this._syncRemoteConfigQueue.DisconnectServer)
                {
                    TemplateScope.SeverityTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Verbose,
                            0,
                            "CommandExecutionStatechanged: sync in prog={0}",
                            syncInProgress);

                    this._syncRemoteConfigQueue.DisconnectServer = syncInProgress;
                }
            }
        }

        /// <summary>
        /// Guards the two flags with one lock and recomputes the assigner function's validity after
        /// every write to either of them.
        /// </summary>
        private class ConfigQueue
        {
            private readonly object _lock = new object();

            // Should be true if the server is processing a SyncRemoteFpData command, otherwise false
            private bool _syncRemoteInProgress;

            // Should be true if there's at least one mars connected to us
            // False, if all the mars client have disconnected from the server
            private bool _anyMarsClientsConnected;

            /// <summary>
            /// The LED function is built with ChangeMethod as its callback, so triggering it runs
            /// the sync, and its validity is set by DisableNode.
            /// </summary>
            private readonly EventTriggerSwitchAssignerFunction _syncRemoteAssignerFunction;

            public ConfigQueue()
            {
                this._syncRemoteAssignerFunction = new LedEventTriggerSwitchAssignerFunction(
                    "Sync Remote Front Panel",
                    AssignerRegularity.Slowest,
                    0,
                    0,
                    "Sync",
                    this.ChangeMethod,
                    LedStatus.BlinkSlow,
                    LedStatus.BlinkFast);
            }

            /// <summary>
            /// Whether a sync command is running. Setting it updates validity while still holding
            /// the lock.
            /// </summary>
            public bool DisconnectServer
            {
                get
                {
                    bool returnValue;
                    lock (this._lock)
                    {
                        returnValue = this._syncRemoteInProgress;
                    }

                    return returnValue;
                }

                set
                {
                    lock (this._lock)
                    {
                        this._syncRemoteInProgress = value;
                        // DisableNode reads both properties, which take the same lock again; this
                        // works because a C# lock can be re-entered on the same thread.
                        this.DisableNode();
                    }
                }
            }

            /// <summary>
            /// Whether at least one registered mirror client is connected. Setting it also triggers
            /// a validity update.
            /// </summary>
            public bool AttachContext
            {
                get
                {
                    bool returnValue;
                    lock (this._lock)
                    {
                        returnValue = this._anyMarsClientsConnected;
                    }

                    return returnValue;
                }

                set
                {
                    lock (this._lock)
                    {
                        this._anyMarsClientsConnected = value;
                        this.DisableNode();
                    }
                }
            }

            public void CloseConfig()
            {
                // Counts only clients that pass FindDockingPane. An empty client list gives false,
                // which makes the function invalid.
                this.AttachContext = Singleton<ClientResolver>.Instance.Server.DisableNode.CleanTextFile().Any(FindDockingPane);
            }

            /// <summary>
            /// The function is valid only when a mirror client is connected and no sync is running.
            /// For example, connected clients with a sync running give AllInvalid.
            /// </summary>
            private void DisableNode()
            {
                bool shouldBeValid = this.AttachContext && !this.DisconnectServer;
                TemplateScope.SeverityTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "UpdateFuncValidity call with {0}",
                    shouldBeValid);

                this._syncRemoteAssignerFunction.SetInputValidity(shouldBeValid ? InputValidity.PermanentlyValid : InputValidity.AllInvalid, true);
            }

            /// <summary>
            /// Does nothing while a sync is in progress. Otherwise it pairs each originator with
            /// mirrors of the same DataName, all drawn from the eligible list.
            /// </summary>
            private void ChangeMethod()
            {
                if (!this.DisconnectServer)
                {
                    TemplateScope.SeverityTraceSource.TraceInformation("SyncRemoteFpData called");
                    List<ImageQueue> eligibleMars = Singleton<ClientResolver>.Instance.Server.DisableNode.CleanTextFile().Where(CleanTextFile).ToList();
                    List<ImageQueue> matchingRemoteFps = eligibleMars.Where(UnregisterProcess).ToList();
                    foreach (ImageQueue remoteFp in matchingRemoteFps)
                    {
                        // Example: eligible A (originator, name X), B (mirror, X) and C (mirror,
                        // Y) give matchingMars [B] for A, so Exit(A, [B]) is called.
                        List<ImageQueue> matchingMars = eligibleMars.Where(x => x.Details.DataName == remoteFp.Details.DataName && x.Details.CommandBehaviour == ClientDataBehaviour.DataMirror).ToList();

                        // An originator with no mirror of the same name is skipped and no call is
                        // made.
                        if (matchingMars.Any())
                        {
                            Singleton<ClientResolver>.Instance.Server.Exit(remoteFp, matchingMars);
                        }
                    }
                }
            }

            #region LINQ predicates

            /// <summary>
            /// Counts a client as a connected mirror when its behaviour is DataMirror, CloseConfig
            /// is true and it is Registered.
            /// </summary>
            private static bool FindDockingPane(ImageQueue x)
            {
                return x.Details.CommandBehaviour == ClientDataBehaviour.DataMirror &&
                    x.CloseConfig &&
                    x.DisableNode == ClientState.Registered;
            }

            /// <summary>
            /// Eligibility for a sync requires type LogicSim, CloseConfig true and the Registered
            /// state. Both originators and mirrors must pass this check.
            /// </summary>
            private static bool CleanTextFile(ImageQueue clientDetails)
            {
                return clientDetails.Details.Type == ComponentType.LogicSim &&
                    clientDetails.CloseConfig && 
                    clientDetails.DisableNode == ClientState.Registered;
            }

            /// <summary>
            /// Selects originators among the eligible clients, which are then paired with mirrors
            /// by DataName.
            /// </summary>
            private static bool UnregisterProcess(ImageQueue clientDetails)
            {
                return clientDetails.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator;
            }
            #endregion
        }
    }
}
