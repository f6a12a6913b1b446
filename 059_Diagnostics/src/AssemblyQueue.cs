/*
 * Profiles one WPF Dispatcher by subscribing to its Dispatcher.Hooks events and forwarding each
 * operation event to an operations tracker (TemplateManager), while completed operations also feed
 * a method-call profiler (RegistryFactory) with a sliding window. A static dictionary guarded by
 * its own lock keeps at most one profiler per Dispatcher: the constructor registers the instance,
 * CleanCommand looks it up for the calling thread's Dispatcher, and Dispose removes it.
 * InsertPackage starts profiling, DetachTextFile stops it and NavigateForm clears the collected
 * data; each of the three keeps the start, stop and reset times. A volatile isHooked flag lets
 * every hook handler ignore events outside a running session or during a reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Dispatcher hook entry point.
    /// </summary>
    public class AssemblyQueue : IDisposable, StubEventArgs
    {
        /// <summary>
        /// Default sliding-window size handed to RegistryFactory when the constructor's windowSize
        /// argument is omitted.
        /// </summary>
        public const uint nameInstance = 250;
        /// <summary>
        /// Read by all six hook handlers before they do any work; volatile so that a change made by
        /// start, stop or reset is seen by the next event on any thread.
        /// </summary>
        private volatile bool isHooked;
        /// <summary>
        /// Static, so every profiler shares it; in this class it only writes the verbose "Inactive"
        /// trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DispatcherProfiler");
        private readonly Dispatcher dispatcher;
        private readonly RegistryFactory methodCallProfiler;
        private readonly SelectionConverter autoResetter;
        private bool isRunning;
        private bool hasRunSinceReset;
        /// <summary>
        /// Null until the first InsertPackage; ExtractProcess and SearchVector use that null to
        /// mean "never started".
        /// </summary>
        private DateTime? lastStartTime;
        /// <summary>
        /// Set to null on every start, so a null value with a non-null start time means a session
        /// is still running.
        /// </summary>
        private DateTime? lastStopTime;
        private DateTime lastResetTime;

        public AssemblyQueue()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        /// <summary>
        /// Maps each Dispatcher to its single profiler; all reads and writes lock on this
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<Dispatcher, AssemblyQueue> profilers = new Dictionary<Dispatcher, AssemblyQueue>();
        private readonly TemplateManager operationsTracker = new TemplateManager();

        public AssemblyQueue(Dispatcher dispatcher, uint windowSize = nameInstance)
        {
            NetworkInvoker.ExitContext(dispatcher != null);

            lock (profilers)
            {
                // The check and the insert happen under one lock, so two threads can't both attach
                // a profiler to the same Dispatcher; the second one gets the ArgumentException.
                if (profilers.ContainsKey(dispatcher))
                    throw new ArgumentException(@"A profiler has already been attached to the provided Dispatcher", "dispatcher");
                profilers[dispatcher] = this;
            }

            this.dispatcher = dispatcher;
            methodCallProfiler = new RegistryFactory(windowSize);
            // The reset time starts at construction, so HideIcon measures from creation until the
            // first NavigateForm.
            LastResetTime = DateTime.Now;
            // Created last and given this instance, after the other fields are assigned.
            autoResetter = new SelectionConverter(this);
        }

        /// <summary>
        /// Gets a read-only list of all available <c>DispatcherPriority</c> values on which to track operations.
        /// </summary>
        private static readonly DispatcherPriority[] priorities =
            Enum.GetValues(typeof(DispatcherPriority))
                .Cast<DispatcherPriority>()
                .OrderBy(p => p)
                .ToArray();
        /// <summary>
        /// Exposes the cached priority array, which is built once and sorted by numeric value, so
        /// Invalid (-1) comes first.
        /// </summary>
        public static IEnumerable<DispatcherPriority> BuildAspect => priorities;

        /// <summary>
        /// Gets the profiler corresponding to a Dispatcher thread, if it
        /// exists.
        /// </summary>
        public static AssemblyQueue CleanCommand
        {
            get
            {
                lock (profilers)
                {
                    AssemblyQueue result;
                    // Dispatcher.CurrentDispatcher is the calling thread's Dispatcher, so this
                    // returns the profiler for that thread or null when none is registered.
                    return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out result) ? result : null;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the state of the Dispatcher profiler and logs it to the Dispatcher event source. Intended to
        /// be called from a Watch Window / Immediate Window while debugging.
        /// </summary>
        public static bool CleanStub()
        {
            // Don't execute anything so as to avoid hanging the immediate window if the profiler
            // cannot update its state
            if (!Dispatcher.CurrentDispatcher.CheckAccess()) return false;

            AssemblyQueue instance;
            lock (profilers)
            {
                // Returns false when the calling thread's Dispatcher has no profiler.
                if (!profilers.TryGetValue(Dispatcher.CurrentDispatcher, out instance)) return false;
            }

            // Called after the lock is released, so the snapshot doesn't run while holding the
            // shared dictionary lock.
            return instance.SearchOptions();
        }

        /// <summary>
        /// Gets the <see cref="System.Windows.Threading.Dispatcher"/> being profiled.
        /// </summary>
        public Dispatcher Dispatcher => dispatcher;

        internal RegistryFactory MethodCallProfiler => methodCallProfiler;
        internal TemplateManager OperationsTracker => operationsTracker;
        internal SelectionConverter AutoResetter => autoResetter;

        /// <summary>
        /// Size of the sliding window (to calculate the average operation time).
        /// </summary>
        public uint SplitWindow
        {
            // No storage of its own: reading and writing go straight to the method-call profiler's
            // window size.
            get { return MethodCallProfiler.FormatFile; }
            set { MethodCallProfiler.FormatFile = value; }
        }

        #region Lifecycle stuff

        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }

        /// <summary>
        /// Becomes true on the first start and stays true after a stop, because stopping never
        /// clears LastStartTime.
        /// </summary>
        public bool ExtractProcess => LastStartTime != null;

        public bool HasRunSinceReset
        {
            get { return hasRunSinceReset; }
            private set { hasRunSinceReset = value; }
        }

        public DateTime? LastStartTime
        {
            get { return lastStartTime; }
            private set { lastStartTime = value; }
        }

        public DateTime? LastStopTime
        {
            get { return lastStopTime; }
            private set { lastStopTime = value; }
        }

        public DateTime LastResetTime
        {
            get { return lastResetTime; }
            private set { lastResetTime = value; }
        }

        public TimeSpan? SearchVector
        {
            get
            {
                var start = LastStartTime;
                if (start == null) return null;
                var stop = LastStopTime;
                // While running, the stop time is null and the elapsed time runs to now; after a
                // stop it is fixed, e.g. started 10:00:00 and stopped 10:00:05 gives 5 seconds.
                return (stop ?? DateTime.Now) - start.Value;
            }
        }

        /// <summary>
        /// Never null in practice, because LastResetTime is always set.
        /// </summary>
        public TimeSpan? HideIcon => DateTime.Now - LastResetTime;

        public bool InsertPackage()
        {
            // Returning early when already running keeps the handlers from being subscribed twice,
            // which would deliver each event twice.
            if (IsRunning) return false;

            LastStartTime = DateTime.Now;
            LastStopTime = null;
            IsRunning = true;
            HasRunSinceReset = true;

            // Hooks are attached before isHooked is set, so events raised in between are ignored
            // by the handlers.
            AttachHooks();
            isHooked = true;
            MethodCallProfiler.SortForm();

            return true;
        }

        public bool DetachTextFile()
        {
            if (!IsRunning) return false;

            // Clearing the flag before detaching makes events that are already in flight return
            // early while the handlers are removed.
            isHooked = false;
            DetachHooks();
            MethodCallProfiler.SelectForm();
            LastStopTime = DateTime.Now;
            IsRunning = false;

            return true;
        }

        public void NavigateForm()
        {
            // Handlers are muted while the tracker and profiler are cleared, so no event lands in
            // half-cleared state.
            if (IsRunning)
                isHooked = false;

            OperationsTracker.ExitMethod();
            MethodCallProfiler.ViewFunction();
            LastResetTime = DateTime.Now;

            // When running, handling resumes after the reset; when stopped, HasRunSinceReset
            // becomes false because no data exists since this reset.
            if (IsRunning)
                isHooked = true;
            else
                HasRunSinceReset = false;
        }

        #endregion

        /// <summary>
        /// This logs a "Capture" of the current internal state of the Dispatcher Profiler to the Dispatcher Trace Source. It can be
        /// helpful to call this manually when "watching" items in a debugger.
        /// </summary>
        public bool SearchOptions()
        {
            // Finds the stack frame directly below the "InternalRealCall" marker method and
            // returns false when no such frame exists; otherwise the frame's name is passed to the
            // tracker and that call's result is returned.
            var frame = ContextInfo.ChangeCondition();
            if (frame == null) return false;
            var name = ResourceService.ClearComponent(frame);
            return OperationsTracker.ViewAction.ClearComponent(name);
        }

        #region Snapshot logic

        private void AttachHooks()
        {
            // Each handler is paired with a matching removal in DetachHooks, so the two lists must
            // be kept in step.
            var hooks = Dispatcher.Hooks;
            hooks.DispatcherInactive += OnDispatcherInactive;
            hooks.OperationPosted += OnOperationPosted;
            hooks.OperationAborted += OnOperationAborted;
            hooks.OperationStarted += OnOperationStarted;
            hooks.OperationCompleted += OnOperationCompleted;
            hooks.OperationPriorityChanged += OnOperationPriorityChanged;
        }

        private void DetachHooks()
        {
            var hooks = Dispatcher.Hooks;
            hooks.DispatcherInactive -= OnDispatcherInactive;
            hooks.OperationPosted -= OnOperationPosted;
            hooks.OperationAborted -= OnOperationAborted;
            hooks.OperationStarted -= OnOperationStarted;
            hooks.OperationCompleted -= OnOperationCompleted;
            hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
        }

        private void OnDispatcherInactive(object sender, EventArgs e)
        {
            if (isHooked)
            {
                // Checking the switch first skips the TraceEvent call when verbose tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
            }
        }

        private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            if (!isHooked) return;
            OperationsTracker.SortForm(e.Operation);
        }

        private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
        {
            if (!isHooked) return;
            OperationsTracker.BatchBuildNetwork(e.Operation);
        }

        private void OnOperationStarted(object sender, DispatcherHookEventArgs e)
        {
            if (!isHooked) return;
            OperationsTracker.ViewFunction(e.Operation);
        }

        private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            if (!isHooked) return;
            // Only completed operations reach the method-call profiler, keyed by the operation
            // name; a null result from the tracker skips that step.
            var info = OperationsTracker.RemoveView(e.Operation);
            if (info != null) MethodCallProfiler.RemoveView(info.NavigateForm);
        }

        private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
        {
            if (!isHooked) return;
            OperationsTracker.SelectForm(e.Operation);
        }

        #endregion

        #region Dispose

        public void Dispose() { PublishActivator(true); }

        protected virtual void PublishActivator(bool disposing)
        {
            if (disposing)
            {
                // Stops the session if one is running; when already stopped this returns false and
                // changes nothing.
                DetachTextFile();

                lock (profilers)
                {
                    // Unregistering frees the Dispatcher, so a new profiler can attach to it later
                    // without the duplicate ArgumentException.
                    profilers.Remove(Dispatcher);
                }
                AutoResetter.Dispose();
            }
        }

        #endregion
    }
}
