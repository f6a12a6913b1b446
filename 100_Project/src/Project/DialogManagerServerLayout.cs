/*
 * Base class for a server command that runs work elements against target clients and publishes a
 * status record as it goes. The constructor takes a process-wide job id and fills the status with
 * the description, command type and client details. CopyEmulator checks the targets, runs the main
 * work, and then runs error-recovery or cancel work depending on the resulting ExecStatus. Its
 * finally block always restores the GC mode and reports completion. Derived classes assign the
 * three work elements and call ChangeGroup, after which element events flow into OnStatusChange.
 * That method builds a status copy and assigns it through UpdateDisk, which notifies subscribers
 * only when the status actually differs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{

    public class DialogManagerServerLayout
    {
        /// <summary>
        /// The Error default keeps GetStateMessage and TraceStatusChange terse unless the switch is
        /// raised.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ServerCommand", SourceLevels.Error, true, false);

    
        /// <summary>
        /// Shared by every command type and incremented atomically, so two commands built at
        /// once on different threads receive different ids.
        /// </summary>
        static int nextJobId;

    
        /// <summary>
        /// Read once per command, this flag lets GetStateMessage return source-element descriptions
        /// even when tracing is at Error.
        /// </summary>
        readonly bool isDevelopmentMode;

   
        private int jobId;

        public int JobId
        {
            get { return jobId; }
            private set { jobId = value; }
        }

     
        private string description;

        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

      
        private ThreadPriority? priority;

        public ThreadPriority? Priority
        {
            get { return priority; }
            private set { priority = value; }
        }

    
        /// <summary>
        /// Subscribers receive every status snapshot through CallCommandStatusHandler, including
        /// the final one after execution.
        /// </summary>
        public System.EventHandler<NodeSerializerServerLayout> wrapperDisposed;

     
        /// <summary>
        /// This is the live status. CopyEmulator and the two flag properties change it in place,
        /// and the UpdateDisk setter replaces it.
        /// </summary>
        private RegistryProviderServerLayout status = new RegistryProviderServerLayout();

        /// <summary>
        /// The getter returns a copy so callers cannot alter the live status. The setter ignores a
        /// value equal to the current one; otherwise it stores the value and notifies subscribers
        /// with a fresh copy.
        /// </summary>
        public RegistryProviderServerLayout UpdateDisk
        {
            get { return new RegistryProviderServerLayout(status); }
            private set
            {
                if(status.Equals(value))
                    return;

                status = value;
                CallCommandStatusHandler( new NodeSerializerServerLayout(UpdateDisk) );
            }
        }

        /// <summary>
        /// These setters write the live status directly and raise no notification; the change is
        /// carried by the next snapshot sent.
        /// </summary>
        public bool ShowXmlFile
        {
            get { return status.NeedsModalDialog; }
            set { status.NeedsModalDialog = value; }
        }

        public bool EditDrive
        {
            get { return status.NeedsStatusBarIndicator; }
            set { status.NeedsStatusBarIndicator = value; }
        }

        protected DialogManagerServerLayout(string description, List<WindowDictionaryServerLayout> targetProxies, ThreadPriority? priority = null)
        {
            // Interlocked.Increment returns the new value, so subtracting 1 numbers commands from
            // zero: with nextJobId at 0 the counter becomes 1 and this command gets id 0.
            JobId = Interlocked.Increment(ref nextJobId) - 1;
            Description = description;
            Priority = priority;
            this.status.LastMessage = "Please wait";
            this.status.CommandType = GetType();
            this.status.State = AssistantInvokerServerLayout.nextPropStore;
            this.status.Id = JobId;
            this.status.CommandDescription = Description;

            this.isDevelopmentMode = ProcessUtil.IsInDevelopmentMode;
            TargetProxies = targetProxies;
            // A null target list makes Select throw here, so construction requires a list, though
            // it may be empty.
            this.status.TargetClientDetails = TargetProxies.Select( proxy => proxy.Details).ToList();
        }


 
        private List<WindowDictionaryServerLayout> targetProxies;

        protected List<WindowDictionaryServerLayout> TargetProxies
        {
            get { return targetProxies; }
            set { targetProxies = value; }
        }

        private ProjectTreeServerLayout mainWorkElement;

        protected ProjectTreeServerLayout MainWorkElement
        {
            get { return mainWorkElement; }
            set { mainWorkElement = value; }
        }

  
        private ProjectTreeServerLayout errorRecoveryWorkElement;

        protected ProjectTreeServerLayout ErrorRecoveryWorkElement
        {
            get { return errorRecoveryWorkElement; }
            set { errorRecoveryWorkElement = value; }
        }

    
        private ProjectTreeServerLayout cancelRecoveryWorkElement;

        protected ProjectTreeServerLayout CancelRecoveryWorkElement
        {
            get { return cancelRecoveryWorkElement; }
            set { cancelRecoveryWorkElement = value; }
        }

        public virtual void CopyEmulator()
        {
            try
            {
                //  First indicate the running phase of the command execution.
                status.State = AssistantInvokerServerLayout.activeManager;
                status.ExecPhase = GroupSettingsServerLayout.syncObjectCache;
                // Direct writes to status bypass the UpdateDisk setter, so this call is what
                // publishes the running phase.
                CallCommandStatusHandler( new NodeSerializerServerLayout(UpdateDisk) );

                // Check that all target clients are ok

                if (!TargetProxies.Any())
                {
                    // An empty target list fails the command without running the main work.
                    status.ExecStatus = DriveFactoryServerLayout.wrapperDisposed;
                    status.ErrorMessage = "No clients were available to run the command.";
                }
                else if (TargetProxies.Any( proxy => proxy.Details.EnablePane() == false ))
                {
                    // Any client whose Details.EnablePane() returns false fails the whole command.
                    status.ExecStatus = DriveFactoryServerLayout.wrapperDisposed;
                    status.ErrorMessage = "One or more clients could not be used in command.";
                }
                else if (TargetProxies.Any( proxy => !proxy.DisconnectAspect ))
                {
                    // A proxy whose DisconnectAspect is false means its connection was lost before
                    // the command started.
                    status.ExecStatus = DriveFactoryServerLayout.wrapperDisposed;
                    status.ErrorMessage = "One or more clients' connections were lost before the command started.";
                }
                else
                {
                    // RunMainWork swallows exceptions, so its outcome reaches ExecStatus only
                    // through element events handled by OnStatusChange, which replace status.
                    RunMainWork();
                }

                // Report the command status/result
                if (status.ExecStatus == DriveFactoryServerLayout.wrapperDisposed)
                {
                    // Phase and status are switched before recovery runs, because the recovery
                    // element's events go through OnStatusChange and start from this status.
                    status.ExecPhase = GroupSettingsServerLayout.activeManager;
                    status.ExecStatus = DriveFactoryServerLayout.nextPropStore;
                    RunErrorRecoveryWork();
                }
                else if (status.ExecStatus == DriveFactoryServerLayout.firstName)
                {
                    // The cancel outcome takes the same route as failure, but with its own phase
                    // and running the cancel element instead.
                    status.ExecPhase = GroupSettingsServerLayout.wrapperDisposed;
                    status.ExecStatus = DriveFactoryServerLayout.nextPropStore;
                    RunCancelWork();
                }

            }
            finally
            {
                // Restore the garbage collection mode
                Singleton<StubProviderServerLayout>.Instance.GcModeControl.DisconnectAspect();

                // Indicate that the command execution is complete or has failed
                status.State = AssistantInvokerServerLayout.wrapperDisposed;
                // Because this is in finally, subscribers get a final snapshot even when an
                // exception escapes the try block.
                CallCommandStatusHandler( new NodeSerializerServerLayout(UpdateDisk) );
            }
        }

        /// <summary>
        /// Only a command with cancel-recovery work can be cancelled; otherwise the default is
        /// returned.
        /// </summary>
        public PageEditorServerLayout AttachContext()
        {
            if (CancelRecoveryWorkElement != null)
            {
                // The presence of the cancel element is the deciding test, but the value comes
                // from the main work element.
                return MainWorkElement.InsertOutline();
            }

            return PageEditorServerLayout.syncObjectCache;
        }

        private void RunMainWork()
        {
            try
            {
                // The specific exception type is caught first so its source element can be logged.
                // Nothing is rethrown, so CopyEmulator always goes on to report status.
                MainWorkElement.BuildDirectory();
            }
            catch (ResourceServiceServerLayout e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() exception in {0}", e.SourceElementInfo);
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Work item exception details: {0}", e.InnerException);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunMainWork() Exception: {0}", e);
            }
        }

        private void RunErrorRecoveryWork()
        {
            try
            {
                // If no error-recovery element was assigned, the resulting NullReferenceException
                // is caught and only logged.
                ErrorRecoveryWorkElement.BuildDirectory();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunErrorRecoveryWork() Exception: {0}", e);
            }
        }

        private void RunCancelWork()
        {
            try
            {
                CancelRecoveryWorkElement.BuildDirectory();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunCancelWork() Exception: {0}", e);
            }
        }


        protected void ChangeGroup()
        {
            // Call this only after all three elements are assigned, or the null element throws.
            // Each call subscribes again, so calling it twice delivers every event twice.
            MainWorkElement.filterInitialized += OnStatusChange;
            ErrorRecoveryWorkElement.filterInitialized += OnStatusChange;
            CancelRecoveryWorkElement.filterInitialized += OnStatusChange;
        }


        private void OnStatusChange(object sender, IconTreeServerLayout e)
        {
            try
            {
                // This is a copy, so the edits below stay off the live status until the assignment
                // through UpdateDisk.
                RegistryProviderServerLayout newStatus = UpdateDisk;

                var senderElement = sender as ProjectTreeServerLayout;
                // A FileAttributeServerLayout event counts as a failure whatever its EventType,
                // because it is checked first.
                if      (e is FileAttributeServerLayout)
                {
                    newStatus.ExecStatus = DriveFactoryServerLayout.wrapperDisposed;
                    newStatus.ErrorMessage = (e as FileAttributeServerLayout).UserErrorMessage;
                }
                else if (e.EventType == BitmapTableServerLayout.nextPropStore)
                {
                    newStatus.ExecStatus = DriveFactoryServerLayout.syncObjectCache;
                }
                else if (e.EventType == BitmapTableServerLayout.syncObjectCache)
                {
                    // Only the sender's own completion sets ExecStatus. A nested element's
                    // completion adds just its output data.
                    if (e.SourceElement == senderElement)
                    {
                        newStatus.ExecStatus = DriveFactoryServerLayout.activeManager;
                    }
                    CollectElementOutputData( e.SourceElement, newStatus );
                }
                else if (e.EventType == BitmapTableServerLayout.activeManager)
                {
                    newStatus.ExecStatus = DriveFactoryServerLayout.firstName;
                }
                else
                {
                    // This is thrown into the method's own catch, so an unknown event is logged
                    // and the status stays unchanged.
                    throw new ArgumentException("Unknown WorkElement status change argument", "e");
                }

                // With no work-element sender, completion is reported as 100 percent.
                newStatus.CompletionPercent = senderElement == null ? 100 : senderElement.QuoteCommand;
                newStatus.LastMessage = GetStateMessage(sender, e);

                TraceStatusChange( sender, e );
                
                // The setter notifies subscribers only when newStatus differs from the current
                // status.
                UpdateDisk = newStatus;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "OnMainStatusChange: exception during processing: {0}", ex);
            }
        }

        private string GetStateMessage(object sender, IconTreeServerLayout e)
        {
            var sourceElement = e.SourceElement;
      
            // The verbose source-element description is used in development mode or when
            // Information tracing is enabled.
            var useSourceDescription =
                isDevelopmentMode /*in this debug version we allow dumping verbose messages even in other configuration, it helps debugging*/
                || trace.Switch.ShouldTrace(TraceEventType.Information);

            if (!useSourceDescription)
            {
                // Otherwise the sender's description is used, with fixed fallback text when the
                // sender is not a work element.
                return (sender as ProjectTreeServerLayout != null) ? (sender as ProjectTreeServerLayout).CloneConnection.UserDescription : "Something went wrong!";
            }

            return sourceElement.CloneConnection.UserDescription;
        }


        private void TraceStatusChange(object sender, IconTreeServerLayout e)
        {
            // Verbose takes precedence, so at most one line is traced for each change.
            if(trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "StatusChange: Source={0} Sender={1}", e, sender as ProjectTreeServerLayout);
            }
            else if(trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "StatusChange: type={0} desc={1} total={2}%",
                    e.EventType,
                    e.SourceElement.CloneConnection.UserDescription,
                    sender is ProjectTreeServerLayout ? (sender as ProjectTreeServerLayout).QuoteCommand.ToString(CultureInfo.InvariantCulture) : "Oh dear");
            }
        }

        private void CollectElementOutputData(ProjectTreeServerLayout element, RegistryProviderServerLayout target)
        {
            try
            {
                // Null entries and entries already in Result are skipped. If enumeration throws,
                // items added so far remain.
                foreach( WorkElementData workElementData in element.FeedbackData)
                {
                    if(workElementData != null && !target.Result.Contains(workElementData))
                    {
                        target.Result.Add(workElementData);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CollectElementOutputData: Exception {0}", e);
            }
        }

        private void CallCommandStatusHandler(NodeSerializerServerLayout args)
        {
            try
            {
                // Copying the delegate to a local avoids a null call if the last subscriber leaves
                // between the check and the call.
                EventHandler<NodeSerializerServerLayout> handler = wrapperDisposed;
                if(handler != null)
                {
                    handler(this, args);
                }
            }
            catch (Exception e)
            {
                // A subscriber that throws is only logged, so command execution continues.
                trace.TraceEvent(TraceEventType.Error, 0, "CallCommandStatusHandler: Exception during command status callbacks: {0}", e);
            }
        }

        public override string ToString()
        {
            // State is read from a status copy.
            return string.Format("{0} {1} {2} {3}", this.GetType().Name, JobId, Description, UpdateDisk.State);
        }
    }
}
