using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Project {
    /// <summary>
    /// Base class for all working objects parameters.
    /// </summary>
    public abstract class IconStream {
        private readonly object activeProcessingElements = new object();
        private readonly List<IconStream> projectRecord = new List<IconStream>();
        private readonly OutlineManager sessionCache;
        private readonly EditorSite uriCache = new EditorSite();
        private string previousHandler;
        private string activePropStore;
        private static Func<IconStream, int> cancelCount;

        /// <param name="jobId">Work element object type and Id</param>
        /// <param name="jobName">Work element name.</param>
        /// <param name="priority">Optional priority, by default Normal</param>
        protected IconStream(int jobId, string jobName, ThreadPriority? priority = null) {
            Priority = priority;
            sessionCache = new OutlineManager(jobId, jobName, 0, 0);
            SearchClient();
        }

        /// <param name="parent">Parent work element</param>
        /// <param name="jobName">Work element name.</param>
        /// <param name="priority">Optional priority, by default Normal</param>
        protected IconStream(IconStream parent, string jobName, ThreadPriority? priority = null) {
            // The parent's priority is inherited first, so a child runs at the parent's priority
            // unless one is passed here.
            Priority = parent.Priority;
            if(priority.HasValue) Priority = priority;
            // The child sits one level below the parent, and its sibling index is the parent's
            // child count before this child is added.
            sessionCache = new OutlineManager(parent.ReplaceWindow.JobId, jobName, parent.ReplaceWindow.HierarchyPosition + 1, parent.RebuildVector);
            // The child is added and subscribed before any Run, so the parent's progress and event
            // relay cover it from the start.
            parent.EditSolution(this);
            parent.SelectDirectory(this);
            SearchClient();
        }

        static readonly PRIRORA.Severity.SeverityTraceSource queryID = new PRIRORA.Severity.SeverityTraceSource("WorkElement", true);

        /// <summary> Observers can subscribe to this event to receive notifications </summary>
        public event EventHandler<AssistantAttribute> pathCache;

        /// <summary> Current warning </summary>
        public string UserWarningMessage {
            get { return previousHandler; }
            protected set { previousHandler = value; }
        }

        /// <summary> Current error </summary>
        public string UserErrorMessage {
            get { return activePropStore; }
            protected set { activePropStore = value; }
        }

        /// <summary> Work element priority, use it instead of Thread.CurrentThread.Priority </summary>
        public ThreadPriority? Priority { get; private set; }

        /// <summary> Work element progress percent </summary>
        public int ConnectTreeNode {
            get { lock(RebuildView) { return uriCache.CompletionPercent; } }
            protected set { lock(RebuildView) { uriCache.CompletionPercent = value; } }
        }

        /// <summary>
        /// Work element time in miliseconds from start execution, including children work time.
        /// </summary>
        public int NavigateDirectory {
            get { lock(RebuildView) { return uriCache.BatchBuildTemplate; } }
        }

        /// <summary> Work element id </summary>
        public OutlineManager ReplaceWindow {
            get { lock(RebuildView) { return sessionCache; } }
        }

        protected object RebuildView { get { return activeProcessingElements; } }
        protected List<IconStream> ReduceDomain { get { lock(RebuildView) { return projectRecord; } } }
        protected int RebuildVector { get { lock(RebuildView) { return projectRecord.Count; } } }
        /// <summary> Input data is user to execute api command </summary>
        public List<PRIRORA.NetworkTypes.DirectData.WorkElementData> InputData { get; private set; }
        /// <summary> Output data received after execution api command </summary>
        public List<PRIRORA.NetworkTypes.DirectData.WorkElementData> OutputData { get; private set; }
        /// <summary> Feedback data received after execution api command </summary>
        public List<PRIRORA.NetworkTypes.DirectData.WorkElementData> FeedbackData { get; private set; }
        /// <summary>
        /// Sync method to run the work element, callbacks are invoked.
        /// Throw exception in error case.
        /// </summary>
        public void IncreaseStore() {
            // A pending cancel is reported once: the first Run after cancelling raises the cancel
            // event and moves the state on, and every later Run returns without doing any work.
            if(uriCache.CancelRequest != null) {
                if(uriCache.CancelRequest.State == DialogTree.sessionCache) {
                    DeployTreeNode(new AssistantAttribute(this, SelectionInfo.sessionCache));
                    uriCache.CancelRequest.State = DialogTree.uriHandle;
                }
                if(uriCache.CancelRequest.State == DialogTree.uriHandle) return;
            }
            ThreadPriority? oldPriority = null;
            try {
                if(Priority.HasValue) {
                    // The caller's thread priority is saved so the finally block can restore it,
                    // even when the work throws.
                    oldPriority = Thread.CurrentThread.Priority;
                    Thread.CurrentThread.Priority = Priority.Value;
                    queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Run: [{0}] set prioriy to {1}", this, Priority.Value);
                }
                uriCache.ExecutionStartTicks = Environment.TickCount;
                DeployTreeNode(new AssistantAttribute(this, SelectionInfo.queryID));
                queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Run: started for {0}", ReplaceWindow);
                UpdatePath();
                // Progress is forced to 100 only after the work returns without error, so a failed
                // step keeps its last reported percent.
                ConnectTreeNode = 100;
                queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Run: finished for {0}", ReplaceWindow);
                DeployTreeNode(new AssistantAttribute(this, SelectionInfo.activeFont));
            } catch (LineSettings lex) {
                // A LineSettings exception is passed on as it stands; any other exception is first
                // reported as an error event and then wrapped with the current user error message.
                CloneAddin(lex);
            } catch (Exception ex) {
                queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Run: error '{0}' for {1}", ex.Message, ReplaceWindow);
                DeployTreeNode(new AddinFactory(this, UserErrorMessage, ex.ToString()));
                CloneAddin(new LineSettings(UserErrorMessage, ReplaceWindow, ex));
            } finally {
                if(oldPriority.HasValue) {
                    Thread.CurrentThread.Priority = oldPriority.Value;
                    queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Run: [{0}] restore priority.", this);
                }
                uriCache.ExecutionEndTicks = Environment.TickCount;
            }
        }
        protected abstract void UpdatePath();
        /// <summary>
        /// Method to cancel the work element
        /// </summary>
        public DialogTree ExitBuilder() {
            // Cancel is refused for the whole tree when any element in it refuses, and then
            // nothing is marked.
            if(!ExtractGroup()) return DialogTree.activeFont;
            ConnectView(new DriveService());
            return DialogTree.sessionCache;
        }
        /// <summary>
        /// Ask the work element and its children do they want to cancel.
        /// </summary>
        protected bool ExtractGroup() {
            if(!JoinXmlFile()) {
                return false;
            }
            foreach (IconStream child in SnapshotChildren()) {
                if(!child.ExtractGroup()) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Mark to cancel the work element and its children.
        /// </summary>
        protected void ConnectView(DriveService request) {
            // The same request object is shared by the whole subtree, so a change to its State by
            // one element is seen by all of them.
            uriCache.CancelRequest = request;
            foreach (IconStream child in SnapshotChildren()) child.ConnectView(request);
        }
        /// <summary>
        /// Check if the work element can cancel, optional to override.
        /// </summary>
        protected virtual bool JoinXmlFile() {
            return true;
        }
        /// <summary>
        /// Method called usaully on error in Run, if it returns, the error will be swallowed.
        /// </summary>
        /// <param name="ex">Exception</param>
        protected virtual void CloneAddin(Exception ex) { throw ex; }
        /// <summary>
        /// Method called before Run and after OnAdding to add children child in list.
        /// </summary>
        protected virtual void EditSolution(IconStream child) {
            lock(RebuildView) {
                projectRecord.Add(child);
                queryID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Added Child element {0} to {1}", child, this);
            }
        }
        /// <summary>
        /// Method called before Run and after OnAddChild to receive Callbacks of children
        /// </summary>
        protected virtual void SelectDirectory(IconStream child) {
            child.pathCache += ReduceTreeNode;
        }
        /// <summary>
        /// Callback to invoke it's pathCache on update else Notify about subchild Update
        /// </summary>
        private void ReduceTreeNode(object sender, AssistantAttribute ev) {
            // Overall progress is recalculated only when a child reports that it has finished, and
            // every child event is then passed on to this element's own observers.
            if(ev.EventType == SelectionInfo.activeFont) {
                RemoveAssembly();
            }
            DeployTreeNode(ev);
        }
        /// <summary>
        /// Calculate overall progress percent and NotifyUpdate
        /// </summary>
        protected virtual void RemoveAssembly() {
            // Integer average of child percents, for example children at 100, 50 and 0 give 150 /
            // 3 = 50. Children are added before they can raise events, so the count is never zero
            // here.
            ConnectTreeNode = ReduceDomain.Sum(cancelCount ?? (cancelCount=EditFile)) / RebuildVector;
        }

        private IconStream[] SnapshotChildren() {
            lock(RebuildView) { return projectRecord.ToArray(); }
        }

        private void SearchClient() {
            InputData = new List<PRIRORA.NetworkTypes.DirectData.WorkElementData>();
            OutputData = new List<PRIRORA.NetworkTypes.DirectData.WorkElementData>();
            FeedbackData = new List<PRIRORA.NetworkTypes.DirectData.WorkElementData>();
            // Every element starts with a generic error text, which Run uses whenever a subclass
            // has not set a more specific one.
            UserErrorMessage = string.Format("System error.");
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread cannot null
        /// it between the check and the call.
        /// </summary>
        private void DeployTreeNode(AssistantAttribute ev) { var handler = pathCache; if(handler!=null) handler(this, ev); }

        public override string ToString() {
            return string.Format("{0}:{1}", GetType().Name, ReplaceWindow) + string.Format(" ({0}%)", ConnectTreeNode);
        }

        private static int EditFile(IconStream ws) {
            return ws.ConnectTreeNode;
        }
    }
}
