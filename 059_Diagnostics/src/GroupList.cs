using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// An object that captures information about a <see cref="Dispatcher"/>.  Information includes the number
    /// of total <see cref="DispatcherOperation"/> and how much time has been spent in each <see cref="DispatcherPriority"/>.
    /// Also the <see cref="TimeSpan"/> between when the <see cref="DispatcherOperation"/> are posted and when they
    /// reach the completed executing can be queried/averaged by priority to help detect lags in input processing.
    /// </summary>
    public class GroupList : IDisposable, DeploymentEditor
    {
        static readonly PRIRORA.Severity.SeverityTraceSource tracer = new PRIRORA.Severity.SeverityTraceSource("DispatcherProfiler");

        /// <summary>
        /// The default maximum number of operations we store per HistoryBin
        /// </summary>
        public const uint handlerCount = 250;

        /// <summary>
        /// Volatile because Reset and Stop clear it while hook callbacks may be checking it.
        /// </summary>
        private volatile Boolean profiling = false;

        /// <summary>
        /// Holds the <see cref="Dispatcher"/> that this object is checking on
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Holds information about the methods called on our <see cref="Dispatcher"/> and how long on average it takes
        /// to perform operations for each method called.  Unlike <see cref="HistoryBins"/> this may not necesarily store
        /// individual <see cref="DispatcherOperation"/>.  Instead this will store the information enough so that we
        /// can compute averages for the "type" of operation. No DispatcherOperations are kept
        /// </summary>
        private readonly ComponentSite methodCallProfiler;

        /// <summary>
        /// Stores summary and detail information about all <see cref="DispatcherOperation"/>.
        /// We keep a few most recent operations per Priority as specified in the constructor. We
        /// also keep a priority-less queue of the most recent operations by either starting, completing, or
        /// aborting. So the summary information is priority-less. While on the other hand the
        /// group info for HistoryBins IS grouped by priorities
        /// </summary>
        private readonly StreamDictionary autoResetter;

        /// <summary>
        /// Stores the information about <see cref="DispatcherOperation"/> while they are still in process.
        /// That is they are removed from this container once they complete/abort execute
        /// </summary>
        private readonly EditorDictionary operationsTracker = new EditorDictionary();

        /// <summary>
        /// Tracks if the profiler is running
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Tracks if the profiler has been used since a reset.
        /// ie. determines if there is valid data in the profiler
        /// </summary>
        private bool hasRunSinceReset;

        /// <summary>
        /// Tracks the starttime of most recent profiling run
        /// </summary>
        private DateTime? lastStartTime;

        /// <summary>
        /// Tracks the stop time of the most recent profiling run
        /// </summary>
        private DateTime? lastStopTime;

        /// <summary>
        /// Tracks the time at which the profiler was most recently reset
        /// </summary>
        private DateTime lastResetTime;

        /// <summary>
        /// Creates a profiler for the current <see cref="Dispatcher"/>.
        /// </summary>
        public GroupList()
            : this(Dispatcher.CurrentDispatcher, handlerCount)
        {
        }

        /// <summary>
        /// Creates a profiler for the given <see cref="Dispatcher"/>.
        /// </summary>
        /// <param name="dispatcher">The <see cref="Dispatcher"/> to profile</param>
        /// <param name="maxOperationsPerPriority">The maximum number of operations stored per priority</param>
        public GroupList(Dispatcher dispatcher, uint maxOperationsPerPriority = handlerCount)
        {
            // Rejects a null dispatcher before it is used as a dictionary key.
            FunctionResolver.EnableToolbar(dispatcher != null);
            lock (profilers)
            {
                // A second profiler on the same Dispatcher throws, so two profilers never record
                // the same hooks.
                if (profilers.ContainsKey(dispatcher))
                {
                    throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
                }

                // Registered before the other fields are set, so CloneForm can find this profiler
                // while the constructor is still running.
                profilers[dispatcher] = this;
            }

            this.dispatcher = dispatcher;
            methodCallProfiler = new ComponentSite(maxOperationsPerPriority);
            LastResetTime = DateTime.Now;
            autoResetter = new StreamDictionary(this);
        }

        #region Static

        private static readonly Dictionary<Dispatcher, GroupList> profilers = new Dictionary<Dispatcher, GroupList>();

        /// <summary>
        /// Every DispatcherPriority value, including Invalid and Inactive, sorted by numeric value.
        /// </summary>
        private static readonly DispatcherPriority[] priorities = (from profileable in Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>()
                                                                 orderby profileable
                                                                 select profileable).ToArray();
        public static IEnumerable<DispatcherPriority> ReduceGroup
        {
            get
            {
                return priorities;
            }
        }

        /// <summary>
        /// Gets the profiler for the current thread.
        /// </summary>
        public static GroupList CloneForm
        {
            get
            {
                lock (profilers)
                {
                    GroupList profiler;
                    return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler) ? profiler : null;
                }
            }
        }

        /// <summary>
        /// Calls <see cref="CleanTeltanex"/> on the profiler of the current Dispatcher.
        /// </summary>
        /// <returns>False if there is no profiler for the current Dispatcher, otherwise the result of <see cref="CleanTeltanex"/></returns>
        public static Boolean FreeNetwork()
        {
            // Checks the calling thread against the dispatcher that CurrentDispatcher returns for
            // it.
            if (!Dispatcher.CurrentDispatcher.CheckAccess())
            {
                return false;
            }

            GroupList profiler;
            lock (profilers)
            {
                if (!profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
                {
                    return false;
                }
            }

            // Called outside the lock, so the tracker's work does not hold the registry lock.
            return profiler.CleanTeltanex();
        }

        #endregion Static

        #region Public

        public Dispatcher Dispatcher
        {
            get
            {
                return dispatcher;
            }
        }

        internal ComponentSite MethodCallProfiler
        {
            get
            {
                return methodCallProfiler;
            }
        }

        internal EditorDictionary OperationsTracker
        {
            get
            {
                return operationsTracker;
            }
        }

        internal StreamDictionary AutoResetter
        {
            get
            {
                return autoResetter;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of operations stored per priority.
        /// </summary>
        public uint DetachMenuItem
        {
            get
            {
                return MethodCallProfiler.BuildSymbol;
            }
            set
            {
                MethodCallProfiler.BuildSymbol = value;
            }
        }

        /// <summary>
        /// Gets whether the profiler is currently running
        /// </summary>
        public Boolean IsRunning
        {
            get
            {
                return isRunning;
            }
            private set
            {
                isRunning = value;
            }
        }

        /// <summary>
        /// Gets whether the profiler has ever been started
        /// </summary>
        public bool HideStore
        {
            get
            {
                // True once Start has run, even after a later Stop or Reset, because Reset does
                // not clear the start time.
                return LastStartTime.HasValue;
            }
        }

        /// <summary>
        /// Gets whether the profiler has been run since the last reset
        /// </summary>
        public Boolean HasRunSinceReset
        {
            get
            {
                return hasRunSinceReset;
            }
            private set
            {
                hasRunSinceReset = value;
            }
        }

        /// <summary>
        /// Gets the time that the profiler was last started
        /// </summary>
        public DateTime? LastStartTime
        {
            get
            {
                return lastStartTime;
            }
            private set
            {
                lastStartTime = value;
            }
        }

        /// <summary>
        /// Gets the time that the profiler was last stopped
        /// </summary>
        public DateTime? LastStopTime
        {
            get
            {
                return lastStopTime;
            }
            private set
            {
                lastStopTime = value;
            }
        }

        /// <summary>
        /// Gets the time that the profiler was last reset
        /// </summary>
        public DateTime LastResetTime
        {
            get
            {
                return lastResetTime;
            }
            private set
            {
                lastResetTime = value;
            }
        }

        /// <summary>
        /// Gets the duration that the profiler was last run for
        /// </summary>
        public TimeSpan? ShowOutline
        {
            get
            {
                DateTime? start = LastStartTime;
                if (!start.HasValue)
                {
                    return null;
                }

                DateTime? stop = LastStopTime;
                // While running, the duration grows with the current time; once stopped, it is
                // fixed.
                return stop.HasValue ? stop.Value - start.Value : DateTime.Now - start.Value;
            }
        }

        /// <summary>
        /// Gets the duration since the profiler was last reset.
        /// </summary>
        public TimeSpan? DisposeResource
        {
            get
            {
                return DateTime.Now - LastResetTime;
            }
        }

        /// <summary>
        /// Starts data collection.
        /// </summary>
        /// <returns>True if the profiler was started otherwise False</returns>
        public Boolean RemoveTreeNode()
        {
            if (IsRunning)
            {
                return false;
            }

            // State is set before Subscribe, and profiling is switched on only after the hooks are
            // attached.
            LastStartTime = DateTime.Now;
            LastStopTime = null;
            IsRunning = true;
            HasRunSinceReset = true;
            Subscribe();
            profiling = true;
            MethodCallProfiler.ReduceBuilder();
            return true;
        }

        /// <summary>
        /// Stops data collection.
        /// </summary>
        /// <returns>True if the profiler was stopped otherwise False</returns>
        public Boolean CheckBuilder()
        {
            if (!IsRunning)
            {
                return false;
            }

            // Profiling is cleared first so hook callbacks that arrive before Unsubscribe finishes
            // record nothing.
            profiling = false;
            Unsubscribe();
            MethodCallProfiler.BuildAddin();
            LastStopTime = DateTime.Now;
            IsRunning = false;

            return true;
        }

        /// <summary>
        /// Clears all the data points out of the profiler without stopping analysis if it's currently being done.
        /// Calling this function does not dispose the profiler. It can still be used afterwards.
        /// </summary>
        public void AllocateXmlFile()
        {
            // Recording is paused while the containers are cleared so that no hook adds to them
            // halfway through the clear.
            if (IsRunning)
            {
                profiling = false;
            }

            OperationsTracker.JoinSelection();
            MethodCallProfiler.OrderOutline();
            LastResetTime = DateTime.Now;

            if (IsRunning)
            {
                profiling = true;
            }
            else
            {
                // When stopped, the cleared data leaves nothing valid, so HasRunSinceReset goes
                // back to false.
                HasRunSinceReset = false;
            }
        }

        /// <summary>
        /// Passes the name of the calling method to the operations tracker.
        /// </summary>
        /// <returns>False if the calling method could not be determined</returns>
        public bool CleanTeltanex()
        {
            // A null frame, when the caller cannot be determined, is reported as false.
            var frame = ActivityDesigner.RemoveToolbox();
            if (frame == null)
            {
                return false;
            }

            var methodName = SelectionToken.CloneLine(frame);
            return OperationsTracker.PublishDialog.CloneLine(methodName);
        }

        #endregion Public

        #region Profiling Changes Registration

        /// <summary>
        /// Subscribe to all of the <see cref="DispatcherHooks"/>
        /// </summary>
        private void Subscribe()
        {
            // These handlers run on the dispatcher's thread, and Subscribe is called once per
            // Start, so handlers are never attached twice.
            DispatcherHooks hooks = Dispatcher.Hooks;
            hooks.DispatcherInactive += OnDispatcherInactive;
            hooks.OperationPosted += OnOperationPosted;
            hooks.OperationAborted += OnOperationAborted;
            hooks.OperationStarted += OnOperationStarted;
            hooks.OperationCompleted += OnOperationCompleted;
            hooks.OperationPriorityChanged += OnOperationPriorityChanged;
        }

        /// <summary>
        /// Unsubscribe from all of the <see cref="DispatcherHooks"/>
        /// </summary>
        private void Unsubscribe()
        {
            DispatcherHooks hooks = Dispatcher.Hooks;
            hooks.DispatcherInactive -= OnDispatcherInactive;
            hooks.OperationPosted -= OnOperationPosted;
            hooks.OperationAborted -= OnOperationAborted;
            hooks.OperationStarted -= OnOperationStarted;
            hooks.OperationCompleted -= OnOperationCompleted;
            hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
        }

        /// <summary>
        /// When the <see cref="Dispatcher"/> has no pending operations it is "inactive"
        /// </summary>
        /// <param name="sender">the <see cref="Dispatcher"/> that raised the event</param>
        /// <param name="e"><see cref="EventArgs.Empty"/></param>
        private void OnDispatcherInactive(object sender, EventArgs e)
        {
            // Log the state change
            if (profiling && tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                tracer.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
            }
        }

        /// <summary>
        /// Executes when a new operation is added to the dispatcher
        /// </summary>
        /// <param name="sender">The dispatcher the operation is posted to</param>
        /// <param name="e">The args about the new operation</param>
        private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            if (!profiling)
            {
                return;
            }

            // Operations posted while profiling is off are never tracked, so their later hooks
            // find no entry.
            OperationsTracker.ReduceBuilder(e.Operation);
        }

        /// <summary>
        /// Executes when the dispatcher aborts an operation
        /// </summary>
        /// <param name="sender">the dispatcher that aborted the operation</param>
        /// <param name="e">the operation that was aborted</param>
        private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
        {
            if (!profiling)
            {
                return;
            }

            OperationsTracker.HideRegistry(e.Operation);
        }

        /// <summary>
        /// Executed when the dispatcher begins executing an operation
        /// </summary>
        /// <param name="sender">the dispatcher that began executing the operation</param>
        /// <param name="e">the operation that began execution</param>
        private void OnOperationStarted(object sender, DispatcherHookEventArgs e)
        {
            if (!profiling)
            {
                return;
            }

            OperationsTracker.OrderOutline(e.Operation);
        }

        /// <summary>
        /// Executes when the dispatcher completes the execution of an operation
        /// </summary>
        /// <param name="sender">the dispatcher that has completed the operation</param>
        /// <param name="e">the operation that has completed</param>
        private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            if (!profiling)
            {
                return;
            }

            // Returns null for operations posted before profiling started or cleared by a reset;
            // those are skipped.
            ProjectCollection tracked = OperationsTracker.CopyStore(e.Operation);
            if (tracked != null)
            {
                MethodCallProfiler.CopyStore(tracked.AllocateXmlFile);
            }
        }

        /// <summary>
        /// Executes when a <see cref="DispatcherOperation"/> has its <see cref="DispatcherPriority"/> changed.
        /// </summary>
        /// <param name="sender"><see cref="Dispatcher" /> in which the operation exists</param>
        /// <param name="e">the operation that had its priority changed along with its new and old priority</param>
        private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
        {
            if (!profiling)
            {
                return;
            }

            OperationsTracker.BuildAddin(e.Operation);
        }

        #endregion Profiling Changes Registration

        #region Dispose Pattern

        /// <summary>
        /// Holds on to profiling data and resources.
        /// </summary>
        ~GroupList()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the profiler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources used by the profiler.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            // The finalizer path does nothing, because hook handlers and the static registry entry
            // keep this object reachable while attached.
            if (disposing)
            {
                // Stop detaches the hooks first, then the Dispatcher is freed for a new profiler.
                CheckBuilder();

                lock (profilers)
                {
                    profilers.Remove(Dispatcher);
                }

                AutoResetter.Dispose();
            }
        }

        #endregion Dispose Pattern
    }
}
