/*
 * Runs a server command in phases and reports each change of its status to CommandStatusChanged
 * subscribers. The constructor takes a unique job id and seeds the status with the target clients'
 * details; a subclass then assigns three work elements and calls SubscribeToWorkElements. Execute
 * validates the targets and runs the main work. It then runs error recovery or cancel work, chosen
 * by the ExecStatus that the work elements' events left behind, and publishes a final status from
 * a finally block. OnMainStatusChange turns work element events into status updates that are
 * published only when they differ from the current one.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace Project
{
    public class ServerCommand
    {
        /// <summary>
        /// Shared across all commands and incremented atomically, so two commands built at once on
        /// different threads receive different ids.
        /// </summary>
        private static int        nextJobId;
        private readonly bool     isInDevelopmentMode;
        public EventHandler<TextFileDictionaryRegistryTree> CommandStatusChanged;
        private int jobId;
        private string               description;
        private ThreadPriority?      priority;
        private List<DeviceEventArgsRegistryTree>targetProxies;
        private MenuItemQueueRegistryTree              mainWorkElement;
        private MenuItemQueueRegistryTree              errorRecoveryWorkElement;
        private MenuItemQueueRegistryTree              cancelRecoveryWorkElement;
        private       GroupStackRegistryTree status                        = new GroupStackRegistryTree();
        protected ServerCommand(string commandDescription, List<DeviceEventArgsRegistryTree> proxies, ThreadPriority? threadPriority = null)
        {
            // Increment returns the new value, so subtracting one makes the first command's id 0,
            // the next 1, and so on.
            JobId                               = Interlocked.Increment(ref nextJobId) - 1;
            Description                            = commandDescription;
            Priority                             = threadPriority;
            // The initial State is urlList with the message "Please wait"; Execute moves it to
            // parentVersion and finally to childUrl.
            status.LastMessage         = "Please wait";
            status.CommandType         = GetType();
            status.State               = PageResolverRegistryTree.urlList;
            status.Id                  = JobId;
            status.CommandDescription  = Description;
            // Read once here; GetStatusMessage uses it to choose which element's description
            // becomes LastMessage.
            isInDevelopmentMode               = ProcessUtil.IsInDevelopmentMode;
            TargetProxies                = proxies;
            // The proxies' details are captured when the command is built, and Select throws
            // ArgumentNullException if proxies is null.
            status.TargetClientDetails = TargetProxies.Select(proxy => proxy.Details).ToList();
        }
        /// <summary>
        /// The switch starts at SourceLevels.Error, so the Information and Verbose checks in
        /// GetStatusMessage and TraceStatusChange are false unless its level is changed.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ServerCommand", System.Diagnostics.SourceLevels.Error, true, false);
        public int JobId
        {
            get
            {
                return jobId;
            }

            private set
            {
                jobId = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }

            private set
            {
                description = value;
            }
        }
        public ThreadPriority? Priority
        {
            get
            {
                return priority;
            }

            private set
            {
                priority = value;
            }
        }
        public GroupStackRegistryTree Status
        {
            get
            {
                // Returns a new GroupStackRegistryTree built from the field rather than the field
                // itself; changes reach the command only through the private setter.
                return new GroupStackRegistryTree(status);
            }

            private set
            {
                // Replaces and publishes only when Equals reports a difference, so an identical
                // update raises no event.
                if (!status.Equals(value))
                {
                    status = value;
                    CallCommandStatusHandler(new TextFileDictionaryRegistryTree(Status));
                }
            }
        }
        public bool NeedsModalDialog
        {
            get
            {
                return status.NeedsModalDialog;
            }

            // Writes straight into the live status without raising CommandStatusChanged; the value
            // goes out with the next published status.
            set
            {
                status.NeedsModalDialog = value;
            }
        }
        public bool NeedsStatusBarIndicator
        {
            get
            {
                return status.NeedsStatusBarIndicator;
            }

            set
            {
                status.NeedsStatusBarIndicator = value;
            }
        }
        protected List<DeviceEventArgsRegistryTree> TargetProxies
        {
            get
            {
                return targetProxies;
            }

            set
            {
                targetProxies = value;
            }
        }
        protected MenuItemQueueRegistryTree MainWorkElement
        {
            get
            {
                return mainWorkElement;
            }

            set
            {
                mainWorkElement = value;
            }
        }
        protected MenuItemQueueRegistryTree ErrorRecoveryWorkElement
        {
            get
            {
                return errorRecoveryWorkElement;
            }

            set
            {
                errorRecoveryWorkElement = value;
            }
        }
        protected MenuItemQueueRegistryTree CancelRecoveryWorkElement
        {
            get
            {
                return cancelRecoveryWorkElement;
            }

            set
            {
                cancelRecoveryWorkElement = value;
            }
        }
        public virtual void Execute()
        {
            try
            {
                // Marks the command as running and publishes that before any target checks, so
                // subscribers see a start event even when validation fails.
                status.State = PageResolverRegistryTree.parentVersion;
                status.ExecPhase = ResourceQueueRegistryTree.cancelInitialized;
                CallCommandStatusHandler(new TextFileDictionaryRegistryTree(Status));
                // Targets are checked in order: none at all, any failing ConnectWindow, then any
                // with LoadControl false. The first match sets ExecStatus childUrl with its
                // message, and the main work is skipped.
                if (!TargetProxies.Any())
                {
                    status.ExecStatus = ActivatorEventArgsRegistryTree.childUrl;
                    status.ErrorMessage = "No clients were available to run the command.";
                }
                else if (TargetProxies.Any(IsUnusable))
                {
                    status.ExecStatus = ActivatorEventArgsRegistryTree.childUrl;
                    status.ErrorMessage = "One or more clients could not be used in command.";
                }
                else if (TargetProxies.Any(HasLostConnection))
                {
                    status.ExecStatus = ActivatorEventArgsRegistryTree.childUrl;
                    status.ErrorMessage = "One or more clients' connections were lost before the command started.";
                }
                else
                {
                    // RunMainWork logs and swallows exceptions, so ExecStatus afterwards is
                    // whatever the work elements reported through OnMainStatusChange.
                    RunMainWork();
                }
                // childUrl, the status set with the error messages above or by a failure event,
                // runs error recovery; userDataID runs the cancel element. Each first resets
                // ExecStatus to urlList and sets its own ExecPhase.
                if (status.ExecStatus == ActivatorEventArgsRegistryTree.childUrl)
                {
                    status.ExecPhase = ResourceQueueRegistryTree.parentVersion;
                    status.ExecStatus = ActivatorEventArgsRegistryTree.urlList;
                    RunErrorRecoveryWork();
                }
                else if (status.ExecStatus == ActivatorEventArgsRegistryTree.userDataID)
                {
                    status.ExecPhase = ResourceQueueRegistryTree.childUrl;
                    status.ExecStatus = ActivatorEventArgsRegistryTree.urlList;
                    RunCancelWork();
                }
            }
            finally
            {
                // Runs even if a phase throws. The final State childUrl is one of the two states
                // CommandHandler.HandleCommandStatus counts as finished.
                Singleton<NodeRegistryTree>.Instance.GcModeControl.InsertPane();
                status.State = PageResolverRegistryTree.childUrl;
                CallCommandStatusHandler(new TextFileDictionaryRegistryTree(Status));
            }
        }
        public AssemblyHelperRegistryTree GetMainWorkResult()
        {
            return CancelRecoveryWorkElement != null ? MainWorkElement.EditSelection() : AssemblyHelperRegistryTree.cancelInitialized;
        }
        private void RunMainWork()
        {
            try
            {
                // IconCollectionRegistryTree is caught first so its SourceElementInfo and inner
                // exception are logged separately; any other exception is logged whole.
                MainWorkElement.OrderIcon();
            }
            catch (IconCollectionRegistryTree ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunMainWork() exception in {0}", ex.SourceElementInfo);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunMainWork() Work item exception details: {0}", ex.InnerException);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunMainWork() Exception: {0}", ex);
            }
        }
        private void RunErrorRecoveryWork()
        {
            try
            {
                // A failure here is only logged, and Execute continues to its finally block.
                ErrorRecoveryWorkElement.OrderIcon();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunErrorRecoveryWork() Exception: {0}", ex);
            }
        }
        private void RunCancelWork()
        {
            try
            {
                CancelRecoveryWorkElement.OrderIcon();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunCancelWork() Exception: {0}", ex);
            }
        }
        /// <summary>
        /// Must run after all three work elements are assigned, since each is dereferenced. All
        /// three feed the same handler, so events from the recovery and cancel elements also update
        /// this command's status.
        /// </summary>
        protected void SubscribeToWorkElements()
        {
            MainWorkElement.categoryID     += OnMainStatusChange;
            ErrorRecoveryWorkElement.categoryID += OnMainStatusChange;
            CancelRecoveryWorkElement.categoryID   += OnMainStatusChange;
        }
        private void OnMainStatusChange(object sender, NetworkFactoryRegistryTree e)
        {
            try
            {
                // Works on a new instance taken from Status and assigns it back at the end, so one
                // event publishes at most one CommandStatusChanged.
                var currentStatus = Status;
                var senderElement = sender as MenuItemQueueRegistryTree;
                // Any DeviceFactoryRegistryTree event counts as a failure carrying its own user
                // message, whatever its EventType.
                if (e is DeviceFactoryRegistryTree)
                {
                    currentStatus.ExecStatus  = ActivatorEventArgsRegistryTree.childUrl;
                    currentStatus.ErrorMessage = (e as DeviceFactoryRegistryTree).UserErrorMessage;
                }
                else
                {
                    switch (e.EventType)
                    {
                        case MenuListRegistryTree.urlList:
                            currentStatus.ExecStatus = ActivatorEventArgsRegistryTree.cancelInitialized;
                            break;
                        case MenuListRegistryTree.cancelInitialized:
                            // ExecStatus becomes parentVersion only when the sender is itself the
                            // event's source element, compared by reference; output data is
                            // collected in either case.
                            if ((object)e.SourceElement == senderElement)
                            {
                                currentStatus.ExecStatus = ActivatorEventArgsRegistryTree.parentVersion;
                            }
                            CollectElementOutputData(e.SourceElement, currentStatus);
                            break;
                        case MenuListRegistryTree.parentVersion:
                            currentStatus.ExecStatus = ActivatorEventArgsRegistryTree.userDataID;
                            break;
                        default:
                            // An unknown event type is caught below, so the status is neither
                            // changed nor published.
                            throw new ArgumentException("Unknown WorkElement status change argument", "e");
                    }
                }
                // Progress comes from the sender's DisposeDatabase; a sender that is not a
                // MenuItemQueueRegistryTree counts as 100.
                currentStatus.CompletionPercent = senderElement != null ? senderElement.DisposeDatabase : 100;
                currentStatus.LastMessage = GetStatusMessage(sender, e);
                TraceStatusChange(sender, e);
                Status = currentStatus;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMainStatusChange: exception during processing: {0}", ex);
            }
        }
        private string GetStatusMessage(object sender, NetworkFactoryRegistryTree e)
        {
            // In development mode or with Information tracing, the event source element's
            // description is shown. Otherwise the sender's description is used, or a fixed text
            // when the sender is not a work element.
            return isInDevelopmentMode || trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information)
                ? e.SourceElement.RebuildToolbar.UserDescription
                : sender is MenuItemQueueRegistryTree ? (sender as MenuItemQueueRegistryTree).RebuildToolbar.UserDescription
                                                        : "Something went wrong!";
        }
        private void TraceStatusChange(object sender, NetworkFactoryRegistryTree e)
        {
            // Verbose takes precedence and logs the whole event and sender; at Information only a
            // one-line summary is logged, with the percentage in invariant culture.
            if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "StatusChange: Source={0} Sender={1}", e, sender as MenuItemQueueRegistryTree);
            }
            else if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StatusChange: type={0} desc={1} total={2}%", e.EventType, e.SourceElement.RebuildToolbar.UserDescription, sender is MenuItemQueueRegistryTree ? (sender as MenuItemQueueRegistryTree).DisposeDatabase.ToString(System.Globalization.CultureInfo.InvariantCulture) : "Oh dear");
            }
        }
        private void CollectElementOutputData(MenuItemQueueRegistryTree element, GroupStackRegistryTree commandStatus)
        {
            try
            {
                // Skips nulls and entries already in Result, so repeated events from the same
                // element add nothing twice; if an exception is thrown, Result keeps what was
                // added before it.
                foreach (WorkElementData workElementData in element.FeedbackData.Where(data => data != null && !commandStatus.Result.Contains(data)))
                {
                    commandStatus.Result.Add(workElementData);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CollectElementOutputData: Exception {0}", ex);
            }
        }
        private void CallCommandStatusHandler(TextFileDictionaryRegistryTree statusArgs)
        {
            try
            {
                // A subscriber's exception is logged and not rethrown, so it cannot stop Execute
                // or OnMainStatusChange; a multicast invocation still skips the subscribers after
                // the one that threw.
                CommandStatusChanged?.Invoke(this, statusArgs);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CallCommandStatusHandler: Exception during command status callbacks: {0}", ex);
            }
        }
        public override string ToString()
        {
            // State is read from a fresh Status instance, giving for example
            // "PostShutdownAllClientsCommand 3 Safe shutdown all clients" followed by the state.
            return string.Format("{0} {1} {2} {3}", GetType().Name, JobId, Description, Status.State);
        }
        private static bool IsUnusable(DeviceEventArgsRegistryTree proxy)
        {
            // This is the same ConnectWindow check ClientConnectionWatcher applies before
            // ListMemory; here a false result makes the proxy unusable.
            return !proxy.Details.ConnectWindow();
        }
        private static bool HasLostConnection(DeviceEventArgsRegistryTree proxy)
        {
            return !proxy.LoadControl;
        }
    }
    public class PostShutdownAllClientsCommand : ServerCommand
    {
        /// <summary>
        /// Targets the list that HideMethod returns from the singleton server's client collection.
        /// </summary>
        public PostShutdownAllClientsCommand() : base("Safe shutdown all clients", Singleton<NodeRegistryTree>.Instance.Server.Clients.HideMethod())
        {
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
            // The elements must exist before SubscribeToWorkElements, which dereferences all
            // three.
            CreateWorkElements();
            SubscribeToWorkElements();
        }
        private void CreateWorkElements()
        {
            // The main element receives the job id, the description and the target proxies; the
            // recovery and cancel elements receive only the job id and a text.
            MainWorkElement     = new DeviceDesignerRegistryTree(JobId, Description, TargetProxies);
            ErrorRecoveryWorkElement = new FormContextRegistryTree(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement   = new FormContextRegistryTree(JobId,        "Dummy cancel work");
        }
    }
}
