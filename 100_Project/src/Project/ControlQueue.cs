using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{

    /// <summary>
    ///     Represents an instance of a ClientQueue.  A client queue has an identified, type, target, worker element,
    ///     and various states.  Worker element - we normally want to say a worker element, but it has a plural form
    ///     in English, hence the long term use of WorkElement for data about the task at hand.
    /// </summary>
    public class ControlQueue
    {
        /// <summary>
        ///     Incrementing counter for command id's
        /// </summary>
        private static int nextJobId;

        /// <summary>
        ///     Whether this instance is running in a scaffolding type environment
        /// </summary>
        private readonly bool isDevelopmentMode;

        /// <summary>
        ///     Handlers called whenever the command status changes.
        /// </summary>
        public EventHandler<TreeNodeList> userDataAvailable;

        /// <summary>
        ///     Current status of this command.
        /// </summary>
        private BuilderService commandStatus = new BuilderService();

        /// <summary>
        /// Every command gets the next id from a shared static counter; the increment is
        /// interlocked, so two commands built at once on different threads get different ids.
        /// </summary>
        protected ControlQueue(string description, List<ImageQueue> targets, ThreadPriority? priority = null)
        {
            // The id is taken before the status fields so the status record carries the same id as
            // JobId from the start.
            JobId = Interlocked.Increment(ref nextJobId) - 1;
            Description = description;
            Priority = priority;

            commandStatus.LastMessage = "Please wait";
            commandStatus.CommandType = GetType();
            commandStatus.State = TemplateSettings.childHandler;
            commandStatus.Id = JobId;
            commandStatus.CommandDescription = Description;
            isDevelopmentMode = ProcessUtil.IsInDevelopmentMode;
            TargetProxies = targets;
            // One details entry is kept per target, in target order; a null target list throws
            // here before the command is usable.
            commandStatus.TargetClientDetails =
            targets.Select(GetDetails).ToList();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ServerCommand", SourceLevels.Error);

        /// <summary>
        ///     Gets the unique command id for this command.
        /// </summary>
        /// <value>The job id.</value>
        public int JobId { get; private set; }

        /// <summary>
        ///     Gets a description of the command.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        ///     Gets a priority for this command.
        ///     Not used in this design.
        /// </summary>
        /// <value>The priority.</value>
        public ThreadPriority? Priority { get; private set; }

        /// <summary>
        ///     Gets a copy of command status related to this instance of the Command (where Command == ClientQueue)
        /// </summary>
        public BuilderService ToggleConnection
        {
            // return a copy to avoid returning ourselves.
            get { return new BuilderService(commandStatus); }
            // Handlers fire only when the new status differs from the current one, so setting an
            // equal status raises no event.
            private set
            {
                if (!commandStatus.Equals(value))
                {
                    commandStatus = value;
                    // Handlers receive a fresh copy, so a listener that changes its argument
                    // cannot alter this command's status.
                    CallCommandStatusHandler(new TreeNodeList(ToggleConnection));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the needsModalityFlag
        /// </summary>
        public bool UncheckAddin
        {
            // These flags are written straight into the live status and raise no status event
            // until the next status change or Exit.
            get { return commandStatus.NeedsModalDialog; }
            set { commandStatus.NeedsModalDialog = value; }
        }

        /// <summary>
        ///     Gets or sets the needsStatusBarIndicator
        /// </summary>
        public bool IncreasePane
        {
            get { return commandStatus.NeedsStatusBarIndicator; }
            set { commandStatus.NeedsStatusBarIndicator = value; }
        }

        /// <summary>
        ///     Gets the targetProxies.
        /// </summary>
        /// <value>TargetProxies.</value>
        protected List<ImageQueue> TargetProxies { get; set; }

        /// <summary>
        ///     Gets the worker element.
        /// </summary>
        /// <value>The main work element.</value>
        protected FileSerializer MainWorkElement { get; set; }

        /// <summary>
        ///     Gets the error recovery work element.
        /// </summary>
        /// <value>The error recovery work element.</value>
        protected FileSerializer ErrorRecoveryWorkElement
        {
            get; set;
        }

        protected FileSerializer CancelRecoveryWorkElement { get; set; }

        /// <summary>
        ///     OnExit should report back to the command state 'completed' the main status of the command work element + error
        ///     recovery or cancel status, if error or cancellation, ready or completed
        /// </summary>
        public virtual void Exit()
        {
            try
            {
                // The first event published here tells listeners the command has started running.
                commandStatus.State = TemplateSettings.idInstance;
                // we may be completing without ExecutePhase having been called
                commandStatus.ExecPhase = ImageType.sessionPosition;
                CallCommandStatusHandler(new TreeNodeList(ToggleConnection));

                // The main work runs first; its status events set ExecStatus, which decides below
                // whether error or cancel recovery follows.
                RunMainWork();

                // Only one of the two recovery paths can run: error recovery is checked first, and
                // cancel recovery runs only when the status is not the error status.
                if (commandStatus.ExecStatus == ConfigCollection.userDataAvailable)
                {
                    commandStatus.ExecPhase = ImageType.idInstance;
                    // The status is reset before recovery runs, so the recovery element's own
                    // events report fresh progress instead of the old error or cancel.
                    commandStatus.ExecStatus = ConfigCollection.childHandler;
                    RunErrorRecoveryWork();
                }
                else
                {
                    if (commandStatus.ExecStatus == ConfigCollection.containerInstance)
                    {
                        commandStatus.ExecPhase = ImageType.userDataAvailable;
                        commandStatus.ExecStatus = ConfigCollection.childHandler;
                        RunCancelWork();
                    }
                }
            }
            finally
            {
                // Restore Garbage collector to workstation normal.
                Singleton<ClientResolver>.Instance.GcModeControl.RebuildStore();
                // The final state is set and published in the finally block, so listeners always
                // see the command end, even if main work or recovery throws.
                commandStatus.State = TemplateSettings.userDataAvailable;

                CallCommandStatusHandler(new TreeNodeList(ToggleConnection));
            }
        }

        public ActivityResolver DisconnectBookmark()
        {
            // The cancel element is checked for null but the main element is the one called, so a
            // command with a cancel element and no main element throws here.
            if (CancelRecoveryWorkElement != null)
            {
                return MainWorkElement.UncheckBuilder();
            }
            return ActivityResolver.sessionPosition;
        }

        /// <summary>
        ///     Run the main work element.
        /// </summary>
        private void RunMainWork()
        {
            try
            {
                // Failures are traced and swallowed, so Exit always goes on to look at ExecStatus
                // and may still run recovery.
                MainWorkElement.UpdateMethod();
            }
            catch (AddinOptions e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() exception in {0}", e.SourceElementInfo);
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Work item exception details: {0}", e.InnerException);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Exception: {0}", e);
            }
        }

        /// <summary>
        ///     Run the error recovery work element.
        /// </summary>
        private void RunErrorRecoveryWork()
        {
            try
            {
                ErrorRecoveryWorkElement.UpdateMethod();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunErrorRecoveryWork() Exception: {0}", e);
            }
        }

        /// <summary>
        ///     Run the cancel recovery work element.
        /// </summary>
        private void RunCancelWork()
        {
            try
            {
                CancelRecoveryWorkElement.UpdateMethod();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunCancelWork() Exception: {0}", e);
            }
        }

        /// <summary>
        ///     Attaches the status change handler to all work elements of the command.
        ///     Assumes that all work elements in compound command are added as
        ///     MainWorkElement, ErrorRecoveryElement, or CancelRecoveryElement
        /// </summary>
        protected void FreeNode()
        {
            // All three work elements must already be set; a null one throws here, and the
            // elements after it are left unhooked.
            MainWorkElement.containerInstance += OnStatusChange;
            ErrorRecoveryWorkElement.containerInstance += OnStatusChange;
            CancelRecoveryWorkElement.containerInstance += OnStatusChange;
        }

        /// <summary>
        ///     Status change handler for the work elements of the command
        /// </summary>
        /// <param name="sender">
        ///     WorkElement raising the status change.  If this object is not the main work element, then we need
        ///     to handle the situation specially
        /// </param>
        /// <param name="e">Details of the status change</param>
        private void OnStatusChange(object sender, OutlineService e)
        {
            try
            {
                // This works on a copy and stores it back at the end, so the status event fires
                // once per change, and only when the copy differs.
                var parameters = ToggleConnection;

                var element = sender as FileSerializer;
                // An error event is checked by type before its EventType, so an error is always
                // recorded as the error status whatever its event type says.
                if (e is ActivitySettings)
                {
                    parameters.ExecStatus = ConfigCollection.userDataAvailable;
                    parameters.ErrorMessage = (e as ActivitySettings).UserErrorMessage;
                }
                else
                {
                    switch (e.EventType)
                    {
                        case BookmarkListPaneSite.childHandler:
                            parameters.ExecStatus = ConfigCollection.sessionPosition;
                            break;
                        case BookmarkListPaneSite.sessionPosition:
                            // Completion is marked only when the completing element is the sender
                            // itself; a nested element finishing reports its output but leaves the
                            // status alone.
                            if (ReferenceEquals(e.SourceElement, element))
                            {
                                parameters.ExecStatus = ConfigCollection.idInstance;
                            }
                            CollectElementOutputData(e.SourceElement, parameters);
                            break;
                        case BookmarkListPaneSite.idInstance:
                            parameters.ExecStatus = ConfigCollection.containerInstance;
                            break;
                        default:
                            // Unknown event types land in the catch below, so they are traced and
                            // the status is not updated.
                            throw new ArgumentException("Unknown WorkElement status change argument", "e");
                    }
                }

                // With no work element as sender, progress is shown as 100 percent.
                parameters.CompletionPercent = element != null ? element.SplitImage : 100;
                parameters.LastMessage = GetStatusMessage(sender, e);

                TraceStatusChange(sender, e);
                ToggleConnection = parameters;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "OnMainStatusChange: exception during processing: {0}",
                                         ex);
            }
        }

        /// <summary>
        ///     Gets the message to report for a status change.
        /// </summary>
        /// <param name="sender">The sender of the status change.</param>
        /// <param name="e">The status change details.</param>
        /// <returns>The message to report.</returns>
        private string GetStatusMessage(object sender, OutlineService e)
        {
            // In development mode, or when Information tracing is on, the message comes from the
            // element that raised the event, so nested progress shows up.
            bool isDebugVersion = isDevelopmentMode || trace.Switch.ShouldTrace(TraceEventType.Information);
            if (isDebugVersion)
            {
                // report directly from event
                return e.SourceElement.DisableStub.UserDescription;
            }
            // release version works through filter causing infrequent reporting
            if (!(sender is FileSerializer))
            {
                // if our event filter is disconnected we could get here:
                return "Something went wrong!";
            }
            return (sender as FileSerializer).DisableStub.UserDescription;
        }

        /// <summary>
        ///     Traces a status change.
        /// </summary>
        /// <param name="sender">The sender of the status change.</param>
        /// <param name="e">The status change details.</param>
        private void TraceStatusChange(object sender, OutlineService e)
        {
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "StatusChange: Source={0} Sender={1}",
                                         e, sender as FileSerializer);
            }
            else
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                trace.TraceEvent(TraceEventType.Information, 0, "StatusChange: type={0} desc={1} total={2}%",
                                         e.EventType,
                                         e.SourceElement.DisableStub.UserDescription,
                                         sender is FileSerializer
                                             ? (sender as FileSerializer).SplitImage.ToString(CultureInfo.InvariantCulture)
                                             : "Oh dear");
            }
        }

        /// <summary>
        ///     Collects the output data of a work element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="parameters">Parameters.</param>
        private void CollectElementOutputData(FileSerializer element, BuilderService parameters)
        {
            try
            {
                // Null entries and entries already in Result are skipped, so repeated completion
                // events do not duplicate output.
                foreach (WorkElementData d in element.FeedbackData)
                {
                    if (d != null)
                    {
                        if (!parameters.Result.Contains(d))
                        {
                            parameters.Result.Add(d);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CollectElementOutputData: Exception {0}", e);
            }
        }

        /// <summary>
        ///     Calls the command status handler.
        /// </summary>
        /// <param name="status">The status.</param>
        private void CallCommandStatusHandler(TreeNodeList status)
        {
            try
            {
                // The delegate is copied to a local first, so a handler removed between the null
                // check and the call cannot cause a null call.
                var del = userDataAvailable;
                if (del != null)
                {
                    del(this, status);
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                         "CallCommandStatusHandler: Exception during command status callbacks: {0}",
                                         e);
            }
        }

        /// <summary>
        ///     Gets a string representation for this ClientQueue suitable for use in debugging.
        /// </summary>
        /// <returns>
        ///     A <see cref="T:System.String"></see> that represents this .
        /// </returns>
        public override string ToString()
        {
            // This reads the status through the copying getter, so each ToString builds a new
            // status object.
            return string.Format("{0} {1} {2} {3}",
                                 GetType().Name,
                                 JobId,
                                 Description,
                                 ToggleConnection.State);
        }

        /// <summary>
        ///     Gets the details of a target client.
        /// </summary>
        /// <param name="image">The target client.</param>
        /// <returns></returns>
        private static ProxyClientDetails GetDetails(ImageQueue image)
        {
            return image.Details;
        }
    }
}
