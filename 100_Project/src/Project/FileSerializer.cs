using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes.Controls;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base class for work elements executed as a tree of workers
    /// </summary>
    public abstract class FileSerializer
    {
        /// <summary>
        /// Warning message for the user after this worker is run
        /// </summary>
        public string UserWarningMessage { get; protected set; }

        /// <summary>
        /// Error message for the user if this worker fails
        /// </summary>
        public string UserErrorMessage { get; protected set; }

        /// <summary>
        /// Thread priority for this worker
        /// </summary>
        public ThreadPriority? Priority { get; private set; }

        /// <summary>
        /// Percent of completion of this worker
        /// </summary>
        public int SplitImage
        {
            // Reads and writes go through the shared lock so a parent summing child percentages
            // never sees a torn update from a running child.
            get { lock (DisconnectConnection) { return state.CompletionPercent; } }
            protected set { lock (DisconnectConnection) { state.CompletionPercent = value; } }
        }

        /// <summary>
        /// Execution order of the worker
        /// </summary>
        public int ResolvePlugin { get { lock (DisconnectConnection) { return state.OrderDisk; } } }

        /// <summary>
        /// Identity of this worker
        /// </summary>
        public TemplateTablePaneSite DisableStub { get { lock (DisconnectConnection) { return identity; } } }

        /// <summary>
        /// Every lock in this class takes this one object; subclasses should lock on it too so they
        /// stay consistent with the base state.
        /// </summary>
        protected object DisconnectConnection { get { return syncRoot; } }
        /// <summary>
        /// Returns the live list, not a copy, so enumerating it outside the lock can race with a
        /// child being added.
        /// </summary>
        protected List<FileSerializer> SplitDevice { get { lock (DisconnectConnection) { return childWorkers; } } }

        /// <summary>
        /// Number of child workers
        /// </summary>
        protected int NavigateCondition { get { lock (DisconnectConnection) { return childWorkers.Count; } } }

        /// <summary>
        /// Data the worker requires to do its job
        /// </summary>
        public List<WorkElementData> InputData { get; private set; }

        /// <summary>
        /// Data the worker generates during its execution
        /// </summary>
        public List<PRIRORA.NetworkTypes.DirectData.WorkElementData> OutputData { get; private set; }
        /// <summary>
        /// Data that will be used after run is completed to feedback the outer world that might check it. E.g. editor working against this worker will re-read data from this list.
        /// </summary>
        public List<PRIRORA.NetworkTypes.DirectData.WorkElementData> FeedbackData { get; private set; }

        /// <summary>
        /// Fixed at construction; the job id and hierarchy depth come from the parent for child
        /// workers.
        /// </summary>
        private readonly TemplateTablePaneSite identity;

        private readonly object syncRoot = new object();

        private readonly List<FileSerializer> childWorkers = new List<FileSerializer>();

        private readonly PaneSitePaneSite state = new PaneSitePaneSite();

        private EventHandler<OutlineService> outline;

        /// <summary>
        /// Initializes a new root instance of the Worker class
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <param name="name">Name of the worker</param>
        /// <param name="priority">Thread priority while this worker runs</param>
        protected FileSerializer(int jobId, string name, ThreadPriority? priority = null)
        {
            // A root worker takes only the priority it is given; null means the thread priority is
            // never changed.
            Priority = priority;
            this.identity = new TemplateTablePaneSite(jobId, name, 0, 0);

            InitializeData();
        }

        /// <summary>
        /// Initialize a new instance of the Worker class
        /// </summary>
        /// <param name="parent">Parent worker</param>
        /// <param name="name">Name of the worker</param>
        /// <param name="priority">Thread priority while this worker runs; the parent's priority is used if not set</param>
        protected FileSerializer(FileSerializer parent, string name, ThreadPriority? priority = null)
        {
            // The parent's priority is inherited first, so an explicit priority only overrides it
            // when not null.
            Priority = parent.Priority;
            if (priority != null)
            {
                Priority = priority;
            }
            
            // Order among siblings is the parent's child count before this worker is added, so the
            // first child gets 0, the second 1, and so on.
            this.identity = new TemplateTablePaneSite(parent.DisableStub.JobId, name, parent.DisableStub.HierarchyPosition + 1, parent.NavigateCondition);

            // Registration happens in the base constructor, before the derived constructor body
            // runs; a parent override of these methods sees a child whose own fields are still
            // unset.
            parent.RemoveFile(this);
            // Without this subscription the parent would not forward the child's events or
            // recompute its percentage when the child finishes.
            parent.FreeDrive(this);
            
            InitializeData();
        }

        /// <summary>
        /// Event for workers outline
        /// </summary>
        public event EventHandler<OutlineService> containerInstance
        {
            // Lock-free add: retry until no other thread replaced the delegate between the read
            // and the swap, so concurrent subscriptions are not lost.
            add
            {
                EventHandler<OutlineService> previous;
                EventHandler<OutlineService> current = outline;
                do
                {
                    previous = current;
                    EventHandler<OutlineService> combined = (EventHandler<OutlineService>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref outline, combined, previous);
                } while (current != previous);
            }

            // Same retry loop as add; removing a handler that is not subscribed leaves the
            // delegate unchanged and the loop ends after one pass.
            remove
            {
                EventHandler<OutlineService> previous;
                EventHandler<OutlineService> current = outline;
                do
                {
                    previous = current;
                    EventHandler<OutlineService> remaining = (EventHandler<OutlineService>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref outline, remaining, previous);
                } while (current != previous);
            }
        }

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("WorkElement", true);

        /// <summary>
        /// Performs the actual work of the worker
        /// </summary>
        protected abstract void ToggleAssistant();

        /// <summary>
        /// Runs this worker
        /// </summary>
        public void UpdateMethod()
        {
            // A cancel request set through the tree is checked here only, before the work starts;
            // a worker already running is not stopped by it.
            if (state.CancelRequest != null)
            {
                // The first worker to see a fresh request reports the cancellation once and marks
                // the shared request, so other workers sharing it do not report it again.
                if (state.CancelRequest.State == ActivityResolver.idInstance)
                {
                    RaiseOutline(new OutlineService(this, BookmarkListPaneSite.idInstance));
                    state.CancelRequest.State = ActivityResolver.userDataAvailable;
                }

                // Any marked request makes this and every later run return without doing work or
                // raising start and finish events.
                if (state.CancelRequest.State == ActivityResolver.userDataAvailable)
                {
                    return;
                }
            }

            // Stays null unless this worker changed the priority, so the finally block only
            // restores what was changed here.
            ThreadPriority? savedPriority = null;
            try
            {
                if (Priority != null)
                {
                    // save current thread priority
                    savedPriority = Thread.CurrentThread.Priority;
                    Thread.CurrentThread.Priority = (ThreadPriority)Priority;
                    tracer.TraceEvent(TraceEventType.Information, 0, "Run: [{0}] set prioriy to {1}", this, Priority.Value);
                }

                // Tick counts wrap after about 24.9 days, so an elapsed time taken from start and
                // end ticks should allow for wrap-around.
                state.ExecutionStartTicks = Environment.TickCount;

                RaiseOutline(new OutlineService(this, BookmarkListPaneSite.childHandler));
                tracer.TraceEvent(TraceEventType.Information, 0, "Run: started for {0}", DisableStub);
                ToggleAssistant();
                // Completion is forced to 100 only after the work returns without throwing; a
                // failed worker keeps its last reported percentage.
                SplitImage = 100;
                tracer.TraceEvent(TraceEventType.Information, 0, "Run: finished for {0}", DisableStub);
                RaiseOutline(new OutlineService(this, BookmarkListPaneSite.sessionPosition));
            }
            catch (AddinOptions ex)
            {
                // A worker failure that is already wrapped goes to the handler without another
                // error event, so it is not reported twice as it moves up the tree.
                UncheckDisk(ex);
            }
            catch (Exception e)
            {
                // Other exceptions are reported with the user message, then wrapped so parents and
                // the handler see one exception type.
                tracer.TraceEvent(TraceEventType.Information, 0, "Run: error '{0}' for {1}", e.Message, DisableStub);
                RaiseOutline(new ActivitySettings(this, UserErrorMessage, e.ToString()));
                UncheckDisk(new AddinOptions(UserErrorMessage, DisableStub, e));
            }
            finally
            {
                // Restored even when the handler rethrows, so a pooled or shared thread does not
                // keep the raised or lowered priority.
                if (savedPriority != null)
                {
                    // restore current thread priority
                    Thread.CurrentThread.Priority = (ThreadPriority)savedPriority;
                    tracer.TraceEvent(TraceEventType.Information, 0, "Run: [{0}] restore priority.", this);
                }
                
                state.ExecutionEndTicks = Environment.TickCount;
            }
        }

        /// <summary>
        /// Cancels this worker and all of its children if none of them refuses
        /// </summary>
        /// <returns>Resulting cancellation state</returns>
        public ActivityResolver UncheckBuilder()
        {
            // check the entire worker tree first
            if (!DeleteAction())
            {
                // Nothing is marked when any worker refuses, so a refused cancel leaves the whole
                // tree running as before.
                return ActivityResolver.sessionPosition;
            }

            // Cancel this worker and all of its children
            RemoveDatabase(new BitmapList());
            // Every worker in the tree shares this one request object, so marking it in one worker
            // is seen by all.
            return ActivityResolver.idInstance;
        }

        /// <summary>
        /// Checks this worker and all of its child workers recursively
        /// </summary>
        /// <returns>true if none of the workers in the tree refuses</returns>
        protected bool DeleteAction()
        {
            // The tree is checked depth first and stops at the first refusal; this worker is
            // checked before its children.
            if (!ReplacePlugin())
            {
                return false;
            }

            FileSerializer[] children;
            lock (DisconnectConnection)
            {
                children = childWorkers.ToArray();
            }

            foreach (FileSerializer childWorker in children)
            {
                if (!childWorker.DeleteAction())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Set cancellation request for this worker and all of its child workers recursively
        /// </summary>
        /// <param name="request">Cancellation request to set</param>
        protected void RemoveDatabase(BitmapList request)
        {
            // Overwrites any earlier request, including one already marked as handled.
            state.CancelRequest = request;
            FileSerializer[] children;
            lock (DisconnectConnection)
            {
                children = childWorkers.ToArray();
            }

            foreach (FileSerializer childWorker in children)
            {
                childWorker.RemoveDatabase(request);
            }
        }

        /// <summary>
        /// Workers that may not be cancelled override this to return false, which blocks cancelling
        /// the whole tree.
        /// </summary>
        protected virtual bool ReplacePlugin()
        {
            return true;
        }

        /// <summary>
        /// Handles an exception raised while running the worker; rethrows it by default
        /// </summary>
        /// <param name="exception">worker exception</param>
        protected virtual void UncheckDisk(Exception exception)
        {
            // Rethrowing here passes the failure to the parent's run, which sends it through its
            // own handler, and so on up to the root.
            throw exception;
        }

        /// <summary>
        /// Accept child worker. To be called from parent worker constructor.
        /// </summary>
        /// <param name="child">new child worker</param>
        protected virtual void RemoveFile(FileSerializer child)
        {
            lock (DisconnectConnection)
            {
                childWorkers.Add(child);
                tracer.TraceEvent(TraceEventType.Information, 0, "Added Child element {0} to {1}", child, ToString());
            }
        }

        /// <summary>
        /// Make parent worker to track outline from child worker. To be called from parent worker constructor.
        /// </summary>
        /// <param name="child">new child worker</param>
        protected virtual void FreeDrive(FileSerializer child)
        {
            child.containerInstance += new EventHandler<OutlineService>(OnChildOutline);
        }

        /// <summary>
        /// Child events are forwarded to this worker's own subscribers, so the root receives events
        /// from every level of the tree.
        /// </summary>
        private void OnChildOutline(object sender, OutlineService args)
        {
            if (args.EventType == BookmarkListPaneSite.sessionPosition)
            {
                // The percentage is only recomputed when a child reports finishing, not on its
                // start.
                CloneTextFile();
            }

            RaiseOutline(args);
        }

        protected virtual void CloneTextFile()
        {
            // Integer mean of the children; with three children at 100, 100 and 0 this gives 66.
            // Only reached from a child event, so the count is at least one.
            SplitImage = SplitDevice.Sum(childWorker => childWorker.SplitImage) / NavigateCondition;
        }

        private void InitializeData()
        {
            InputData = new List<WorkElementData>();
            OutputData = new List<WorkElementData>();
            FeedbackData = new List<WorkElementData>();

            // Default shown to the user when a subclass sets no more specific message.
            UserErrorMessage = "System error.";
        }

        /// <summary>
        /// The handler is read once into a local so a concurrent unsubscribe cannot make it null
        /// between the check and the call.
        /// </summary>
        private void RaiseOutline(OutlineService args)
        {
            EventHandler<OutlineService> handler = outline;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, DisableStub) + string.Format(" ({0}%)", SplitImage);
        }
    }
}
