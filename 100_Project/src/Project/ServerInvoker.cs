using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    /// <summary>
    /// Summary of ServerInvoker.
    /// </summary>
    public class ServerInvoker
    {
        readonly bool PersistenceTrace = ProcessUtil.IsInDevelopmentMode;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ServerCommand", SourceLevels.Error, true, false);

        /// <summary>
        /// This static counter is incremented atomically, so ids stay unique when commands are built
        /// on several threads at once. The first id is 0.
        /// </summary>
        private static int sNextJobId;

        private int mJobId;

        /// <summary>
        /// ID number unique for all command instances
        /// </summary>
        public int JobId
        {
            get => mJobId;
            private set => mJobId = value;
        }

        private string mDescription;

        /// <summary>
        /// Description of action command is invoking
        /// </summary>
        public string Description
        {
            get => mDescription;
            private set => mDescription = value;
        }

        private ThreadPriority? mPriority;

        /// <summary>
        /// Desired thread priority with which to run the main work work item
        /// </summary>
        public ThreadPriority? Priority
        {
            get => mPriority;
            private set => mPriority = value;
        }

        private AssistantType assistantType = new AssistantType ();

        /// <summary>
        /// Provide thread-safe status to GUI using instance of CommandState for each state change
        /// </summary>
        public AssistantType SelectIcon
        {
            // Callers always get a copy, so editing the returned state never changes the command's
            // own state without going through the setter.
            get => new AssistantType (assistantType);
			private set
            {		
                // Listeners are notified only when the new state differs from the current one, so
                // repeated identical updates raise no event.
                if (!assistantType.Equals (value))
                {
                    assistantType = value;
                    NavigateSolution (new ToolbarInvoker (SelectIcon));
                }
            }
        }

        /// <summary>
        /// Does the command need a modal dialog?
        /// </summary>
        public bool ShowDatabase
        {
            get => assistantType.NeedsModalDialog;
			set => assistantType.NeedsModalDialog = value;
		}

		/// <summary>
        /// Does the command need a status bar indicator?
        /// </summary>
        public bool ToggleDevice
        {
            get => assistantType.NeedsStatusBarIndicator;
			set => assistantType.NeedsStatusBarIndicator = value;
		}

		/// <summary>
        /// Client proxy list target (owned and externalized by manager)
        /// </summary>
        private List<ControlManager> mTargetProxies;

        protected List<ControlManager> TargetProxies
        {
            get => mTargetProxies;
			set => mTargetProxies = value;
		}

		/// <summary>
        /// To be implemented by derived classes as a single WorkElement
        /// </summary>
        private IconStream mMainWorkElement;

        protected IconStream MainWorkElement
        {
            get => mMainWorkElement;
			set => mMainWorkElement = value;
		}

		/// <summary>
        /// WorkElement that error recovery operations can use if needed
        /// </summary>
        private IconStream mRecoveryWorkElement;

        protected IconStream ErrorRecoveryWorkElement
        {
            get => mRecoveryWorkElement;
			set => mRecoveryWorkElement = value;
		}

		/// <summary>
        /// WorkElement that cancel operations can use if needed
        /// </summary>
        private IconStream mCancelWorkElement;

        protected IconStream CancelRecoveryWorkElement
        {
            get => mCancelWorkElement;
			set => mCancelWorkElement = value;
		}


		/// <summary>
		/// targetProxies must not be null, because the client details are projected from it below.
		/// </summary>
		protected ServerInvoker(string description, List<ControlManager> targetProxies, ThreadPriority? priority = null)
        {
            // next unique ID for all commands
            mJobId = Interlocked.Increment(ref sNextJobId) - 1;
            mDescription = description;
            mPriority = priority;

            // by default, the status message asks the user to wait
            assistantType.LastMessage = "Please wait";

            // by default, command state indicates the type of this command
            assistantType.CommandType = GetType ();

            // by default, command state is always unstarted
            assistantType.State = StubHelper.queryID;

            // GUI API expects command ID, description and CommandState
            assistantType.Id = mJobId;
            assistantType.CommandDescription = mDescription;


            // derived classes populate mMainWorkElement, mRecoveryWorkElement and mCancelWorkElement
            TargetProxies = targetProxies;

            // and the command target client details are required
            assistantType.TargetClientDetails = (from client in targetProxies select client.Details).ToList ();
        }

        /// <summary>
        /// Run the command and the recovery work it may need
        /// </summary>
        public virtual void ExtractTextFile()
        {
            try
            {
                // we're starting now
                assistantType.State = StubHelper.sessionCache;
                // default to phase 0 (main work)
                assistantType.ExecPhase = GroupSite.activeFont;
                NavigateSolution (new ToolbarInvoker (SelectIcon));

                // ExtractToolbar catches every exception, so ExecStatus as set by the status
                // handler decides which branch runs next.
                ExtractToolbar (); // and we're done if all was OK

                // A failed main run triggers error recovery. A cancelled run triggers cancel work.
                // Any other status runs no recovery.
                if (assistantType.ExecStatus == ActionConverter.uriHandle)
                {
                    assistantType.ExecPhase = GroupSite.sessionCache;
                    // The status is reset before recovery, so the handler reports the recovery
                    // element's result rather than the earlier failure.
                    assistantType.ExecStatus = ActionConverter.queryID;

                    SaveDialog ();
                }
                else if (assistantType.ExecStatus == ActionConverter.pathCache)
                {
                    assistantType.ExecPhase = GroupSite.uriHandle;
                    assistantType.ExecStatus = ActionConverter.queryID;

                    GenerateSelection ();
                }
            }
			finally
            {
                // indicate all done with either success or fail
                Singleton<TreeNodeManager>.Instance.GcModeControl.SortPlugin();
                assistantType.State = StubHelper.uriHandle;
                NavigateSolution (new ToolbarInvoker (SelectIcon));
            }
        }


        /// <summary>
        /// Must be called just before the command executes. This will prepare it for execution.
        /// </summary>
        /// <returns>A command tree containing any commands needed to be executed on a
        /// timeout, or an empty command tree if none are needed</returns>
        public DialogTree QuoteDeployment()
		{
	        // This checks the cancel element, but the tree returned comes from the main element.
	        if (CancelRecoveryWorkElement != null)
	        {
		        return MainWorkElement.ExitBuilder();
	        }
	        else
	        {
		        return DialogTree.activeFont;
	        }
        }

        /// <summary>
        /// Run main work in this thread
        /// </summary>
        private void ExtractToolbar()
        {
            try
            {
                // Exceptions are only traced; the outcome reaches ExecStatus solely through the
                // status change events.
                MainWorkElement.IncreaseStore();
            }
            catch (LineSettings baseEx)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() exception in {0}", baseEx.SourceElementInfo);
                Trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Work item exception details: {0}", baseEx.InnerException);
            }
            catch (Exception excp)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Exception: {0}", excp);
            }
        }

		/// <summary>
		/// Run error recovery work in this thread
		/// </summary>
		private void SaveDialog()
		{
			try
			{
				ErrorRecoveryWorkElement.IncreaseStore();
			}
			catch (Exception excp)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "RunErrorRecoveryWork() Exception: {0}", excp);
			}
		}

		/// <summary>
		/// Run cancel work in this thread
		/// </summary>
		private void GenerateSelection()
		{
			try
			{
				CancelRecoveryWorkElement.IncreaseStore();
			}
		    catch (Exception excp)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "RunCancelWork() Exception: {0}", excp);
			}
		}

        /// <summary>
        /// Must be called after all work elements have been created and assigned
        /// </summary>
        protected void CheckForm()
        {
            // react to status change on all WorkElements
            MainWorkElement.pathCache += ReduceAssembly;
            ErrorRecoveryWorkElement.pathCache += ReduceAssembly;
            // Handlers are never removed, so the work elements keep this command alive for as long
            // as they themselves live.
            CancelRecoveryWorkElement.pathCache += ReduceAssembly;
        }

        /// <summary>
        /// Handles status change notifications from work elements
        /// </summary>
        /// <param name="sender">workElement sending notification</param>
        /// <param name="statusChangeArgs">status change details</param>
        private void ReduceAssembly(object sender, AssistantAttribute statusChangeArgs)
        {
            try
            {
                // SelectIcon returns a copy, which is edited here and published only at the end
                // through the setter.
                var state = SelectIcon;	// get the current status
                var workElement = sender as IconStream;

                // is the sender a task?
                if (statusChangeArgs is AddinFactory)
                {
                    // task done, either connection failed or we ran out of time
                    state.ExecStatus = ActionConverter.uriHandle;
                    state.ErrorMessage = (statusChangeArgs as AddinFactory).UserErrorMessage;
                }
                else
                {
                    switch (statusChangeArgs.EventType)
                    {
                        case SelectionInfo.queryID:
                            state.ExecStatus = ActionConverter.activeFont;
                            break;
                        case SelectionInfo.activeFont:
                            // Only the element that raised the event counts as done; events from
                            // its children just collect feedback data.
                            if (statusChangeArgs.SourceElement == workElement)
                            {
                                // all done ok - done when root element reports done
                                state.ExecStatus = ActionConverter.sessionCache;
                            }
                            UnregisterOutline(statusChangeArgs.SourceElement, state);
                            break;
                        case SelectionInfo.sessionCache:
                            state.ExecStatus = ActionConverter.pathCache;
                            break;
                        default:
                            // The exception is caught below, so an unknown event type is traced
                            // and no state is published.
                            throw new ArgumentException("Unknown WorkElement status change argument", "e");
                    }
                }

				// animate the progress indicator (if any)
                state.CompletionPercent = (workElement != null) ? workElement.ConnectTreeNode : 100;

                // Update status
                state.LastMessage = TestDockingPane (sender, statusChangeArgs);

                // record on where we are
                SaveOptions (sender, statusChangeArgs);

                // tell everyone else
                SelectIcon = state;
            }
            catch (Exception excp)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OnMainStatusChange: exception during processing: {0}", excp);
            }
	    }

        private string TestDockingPane (object sender, AssistantAttribute statusChangeArgs)
        {
            // The source element's description is used only when tracing is enabled; otherwise the
            // sender's description, or a fixed fallback, is used.
            bool logStatusMessages = PersistenceTrace || Trace.Switch.ShouldTrace(TraceEventType.Information);

            return logStatusMessages 
                ? statusChangeArgs.SourceElement.ReplaceWindow.UserDescription
                : (sender is IconStream) ? (sender as IconStream).ReplaceWindow.UserDescription : "Something went wrong!";
        }

        private void SaveOptions (object sender, AssistantAttribute statusChangeArgs)
        {
            // record on where we are
            // Tracing
            if (Trace.Switch.ShouldTrace (TraceEventType.Verbose))
			{
				Trace.TraceEvent (TraceEventType.Verbose, 0, "StatusChange: Source={0} Sender={1}", statusChangeArgs, sender as IconStream);
			}
			else if (Trace.Switch.ShouldTrace (TraceEventType.Information))
			{
                Trace.TraceEvent (TraceEventType.Information, 0, "StatusChange: type={0} desc={1} total={2}%", statusChangeArgs.EventType, statusChangeArgs.SourceElement.ReplaceWindow.UserDescription, sender is IconStream ? (sender as IconStream).ConnectTreeNode.ToString (CultureInfo.InvariantCulture) : "Oh dear");
			}
		}

		/// <summary>
		/// Gets the feedback data from a WorkItem and adds it to the list of output data for this command
		/// </summary>
		/// <param name="workElement">WorkItem whose feedback data is to be retrieved</param>
		/// <param name="state">New CommandState to be broadcasted with the feedback data</param>
		private void UnregisterOutline (IconStream workElement, AssistantType state)
		{
			try
			{
                // transfer any feedback data to our local list
				foreach (WorkElementData feedbackData in workElement.FeedbackData)
				{
					// feedback data may be null
					if (feedbackData != null)
					{
						// Feedback from several done events is merged without duplicates, using
						// the type's equality.
						if (!state.Result.Contains (feedbackData))
						{
						    state.Result.Add (feedbackData);
						}
					}
				}
			}
			catch (Exception excp)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "CollectElementOutputData: Exception {0}", excp);
			}
		}

        /// <summary>
		/// Reports a command status change to the listeners
		/// </summary>
		/// <param name="state"></param>
		private void NavigateSolution (ToolbarInvoker state)
        {
            try
            {
                // The handler is copied to a local first, so one that is removed after the null
                // check is still not called on null.
                EventHandler<ToolbarInvoker> handler = uriHandle;
                if (handler != null)
                {
                    // Exceptions thrown by listeners are traced and swallowed, so one failing
                    // listener never stops a command.
                    handler (this, state);
                }
            }
            catch (Exception excp)
            {
				Trace.TraceEvent (TraceEventType.Error, 0, "CallCommandStatusHandler: Exception during command status callbacks: {0}", excp);
			}
		}

        public EventHandler<ToolbarInvoker> uriHandle;

        /// <summary>
        /// ToString for debug and diagnostics
        /// </summary>
        /// <returns>String representation of this</returns>
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", GetType().Name, JobId, Description, SelectIcon.State);
        }
    }
}
