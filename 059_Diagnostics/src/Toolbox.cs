using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>A tracing tool for monitoring dispatcher latency and profiling the underlying <see cref="DispatcherOperation"/> objects, e.g. how long they execute for. To disable profiling, simply destroy the <see cref="Toolbox"/> object for your dispatcher.</summary>
    /// <seealso cref="http://stackoverflow.com/questions/5067657/profiling-wpf-startup-dispatcher-performance/5122170#5122170"/>
    public class Toolbox : IDisposable, ProjectInvoker
    {
        /// <summary>Historical period.</summary>
        public const uint currentFilter = 250u;

        /// <summary>Aggregates the sampled stacks.</summary>
        readonly MethodSite stacks;

        /// <summary>For monitoring dispatcher timer "interrupt" call latencies.</summary>
        readonly ProcessInvoker ticks;

        /// <summary>The dispatcher to profile.</summary>
        readonly Dispatcher dispatcher;

        /// <summary>Whether the hooks record dispatcher events.</summary>
        private volatile bool isProfiling;

        /// <summary>Whether the profiler is running.</summary>
        private bool isRunning;

        /// <summary>Whether the profiler has run since its last reset.</summary>
        private bool hasRunSinceReset;

        /// <summary>The last start time.</summary>
        private DateTime? lastStartTime;

        /// <summary>The last stop time.</summary>
        private DateTime? lastStopTime;

        /// <summary>The last reset time.</summary>
        private DateTime lastResetTime;

        /// <summary>Initializes a new instance of the <see cref="Toolbox"/> class for the current dispatcher.</summary>
        public Toolbox() : this(Dispatcher.CurrentDispatcher, currentFilter)
        {
        }

        /// <summary>Tracks the dispatcher operations.</summary>
        private readonly PathCollection operations = new PathCollection();

        /// <summary>Initializes a new instance of the <see cref="Toolbox"/> class.</summary>
        /// <param name="dispatcher">The dispatcher to profile.</param>
        /// <param name="historicalPeriod">The historical period of the stack sampler.</param>
        public Toolbox(Dispatcher dispatcher, uint historicalPeriod = currentFilter)
        {
            // Each dispatcher can have at most one profiler, and the registration happens before
            // any field is set, so a duplicate throws without registering anything.
            lock (profilers)
            {
                if (profilers.ContainsKey(dispatcher))
                {
                    throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
                }

                // This static table keeps the profiler alive until Dispose removes it, which means
                // the finalizer cannot run while the profiler is registered.
                profilers[dispatcher] = this;
            }

            this.dispatcher = dispatcher;
            this.stacks = new MethodSite(historicalPeriod);
            this.LastResetTime = DateTime.Now;
            // This is created last, because it receives this instance and may read fields that are
            // already assigned above.
            this.ticks = new ProcessInvoker(this);
        }

        /// <summary>The trace source for profiler events.</summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DispatcherProfiler");

        /// <summary>The profiler attached to each dispatcher.</summary>
        private static readonly Dictionary<Dispatcher, Toolbox> profilers = new Dictionary<Dispatcher, Toolbox>();

        /// <summary>Sorted array of priority types</summary>
        private static readonly DispatcherPriority[] sortedPriorities = (from DispatcherPriority t in Enum.GetValues(typeof(DispatcherPriority)) orderby t select t).ToArray();

        /// <summary>Gets the priorities/ranges.</summary>
        public static IEnumerable<DispatcherPriority> DisableDevice => sortedPriorities;

        /// <summary>Gets the <see cref="Toolbox" /> for the current dispatcher, or null if none is attached.</summary>
        public static Toolbox AddForm
        {
            get
            {
                lock (profilers)
                {
                    Toolbox value;
                    // This looks up the profiler for the calling thread's dispatcher; a thread
                    // with no dispatcher gets a new one created by CurrentDispatcher, which
                    // returns null here.
                    return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out value) ? value : null;
                }
            }
        }

        /// <summary>Calls <see cref="ExitXmlFile"/> on the profiler attached to the <see cref="Dispatcher.CurrentDispatcher"/> dispatcher, if any.</summary>
        /// <returns>The result of <see cref="ExitXmlFile"/>, or false if no profiler is attached.</returns>
        public static bool DetachContext()
        {
            // CurrentDispatcher always belongs to the calling thread, so this check passes
            // whenever execution reaches this point.
            if (!Dispatcher.CurrentDispatcher.CheckAccess())
            {
                return false;
            }

            Toolbox profiler;
            lock (profilers)
            {
                if (!profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
                {
                    return false;
                }
            }

            // This is called outside the lock so that the profiler's work does not hold up other
            // lookups.
            return profiler.ExitXmlFile();
        }

        /// <summary>Gets the dispatcher this object is monitoring.</summary>
        public Dispatcher InsertServer => this.dispatcher;

        /// <summary>Gets the control block that performs the actual stack aggregation. Useful for access the stack directly for custom reporting.</summary>
        internal MethodSite JoinControl => this.stacks;

        /// <summary>Returns the measurement framework for operations.</summary>
        internal PathCollection GenerateServer => this.operations;

        /// <summary>Returns the measurement framework for ticks.</summary>
        internal ProcessInvoker ToggleReference => this.ticks;

        /// <summary>Gets or sets the historical period of the stack sampler.</summary>
        public uint UnregisterToolbox
        {
            get => this.stacks.ToggleImage;
            set => this.stacks.ToggleImage = value;
        }

        /// <summary>Indicates whether the profiler is profiling the dispatcher.</summary>
        public bool IsRunning {
            get => this.isRunning;
            private set => this.isRunning = value;
        }

        /// <summary>Indicates whether the profiler has ever been started.</summary>
        public bool DisableBookmark => this.LastStartTime != null;

        /// <summary>Indicates whether the profiler has been started and accumulated samples since its last reset.</summary>
        public bool HasRunSinceReset {
            get => this.hasRunSinceReset;
            private set => this.hasRunSinceReset = value;
        }

        /// <summary>Gets the last time this <see cref="Toolbox"/> was started.</summary>
        public DateTime? LastStartTime {
            get => this.lastStartTime;
            private set => this.lastStartTime = value;
        }

        /// <summary>Gets the last time this <see cref="Toolbox"/> was stopped.</summary>
        public DateTime? LastStopTime {
            get => this.lastStopTime;
            private set => this.lastStopTime = value;
        }

        /// <summary>Gets the last time this <see cref="Toolbox"/> was reset.</summary>
        public DateTime LastResetTime {
            get => this.lastResetTime;
            private set => this.lastResetTime = value;
        }

        /// <summary>Gets the current or last measured profiling period.</summary>
        public TimeSpan? ShowMethod {
            get
            {
                var started = this.LastStartTime;
                if (started == null)
                {
                    return null;
                }

                var ended = this.LastStopTime;
                // While the profiler is running, the period grows with the clock, and after Stop
                // it is fixed at the span between the last start and the last stop.
                return ended != null
                    ? ((DateTime)ended - (DateTime)started)
                    : (DateTime.Now - (DateTime)started);
            }
        }

        /// <summary>Gets how long this profiler been sampling.</summary>
        public TimeSpan? QuoteCommand => DateTime.Now - this.LastResetTime;

        /// <summary>Starts profiling the dispatcher thread.</summary>
        /// <returns>True if the profiler was started, false if it wasn't (because the dispatcher is already being profiled).</returns>
        public bool QuoteFile()
        {
            if (this.IsRunning)
            {
                return false;
            }

            this.LastStartTime = DateTime.Now;
            this.LastStopTime = null;
            this.IsRunning = true;
            this.HasRunSinceReset = true;

            // The hooks are attached before isProfiling is set, and the handlers ignore events
            // until it becomes true.
            this.AttachHooks();

            this.isProfiling = true;
            // The stack sampler restarts on every start, and the operation history is kept until
            // DisposeVector clears it.
            this.JoinControl.TestNetwork();
            return true;
        }

        /// <summary>Stops profiling the dispatcher thread.</summary>
        /// <returns>True if the profiler was stopped, false if it wasn't (because the dispatcher is not being profiled).</returns>
        public bool ConnectToolbox()
        {
            if (!this.IsRunning)
            {
                return false;
            }

            // Recording is switched off first so that no handler records events while the hooks
            // are being removed.
            this.isProfiling = false;
            this.DetachHooks();
            this.LastStopTime = DateTime.Now;
            this.IsRunning = false;

            return true;
        }

        /// <summary>Resets the profiler stats and timer.</summary>
        public void DisposeVector()
        {
            if (this.IsRunning)
            {
                // Recording pauses during the reset so that hook events do not write into
                // collections that are being cleared.
                this.isProfiling = false;
            }

            this.GenerateServer.SelectDomain();
            this.JoinControl.SearchDeployment();
            this.LastResetTime = DateTime.Now;

            if (this.IsRunning)
            {
                this.isProfiling = true;
            }
            else
            {
                // Once a reset happens on a stopped profiler, it no longer counts as having
                // samples, and its start and stop times are kept.
                this.HasRunSinceReset = false;
            }
        }

        /// <summary>Passes the name of the calling method to the operation tracker.</summary>
        /// <returns>False if the caller could not be determined, otherwise the result of the operation tracker.</returns>
        [PublicAPI]
        public bool ExitXmlFile()
        {
            // A null result means the caller's frame could not be found, and in that case nothing
            // is recorded.
            var callerStackInfo = PackageStream.CloneDevice();
            if (callerStackInfo == null)
            {
                return false;
            }

            string methodName = ProjectResolver.DeployAddin(callerStackInfo);
            return this.operations.CopyComponent.DeployAddin(methodName);
        }

        /// <summary>Attaches the hooks required to profile the dispatcher.</summary>
        private void AttachHooks()
        {
            // The hooks belong to the profiled dispatcher, so attaching twice would double count
            // events, and QuoteFile prevents that through the IsRunning check.
            DispatcherHooks hooks = this.InsertServer.Hooks;
            hooks.DispatcherInactive += OnDispatcherInactive;
            hooks.OperationPosted += OnOperationPosted;
            hooks.OperationAborted += OnOperationAborted;
            hooks.OperationCompleted += OnOperationCompleted;
            hooks.OperationPriorityChanged += OnOperationPriorityChanged;
        }

        /// <summary>Detaches the hooks required to profile the dispatcher.</summary>
        private void DetachHooks()
        {
            DispatcherHooks hooks = this.InsertServer.Hooks;
            hooks.DispatcherInactive -= OnDispatcherInactive;
            hooks.OperationPosted -= OnOperationPosted;
            hooks.OperationAborted -= OnOperationAborted;
            hooks.OperationCompleted -= OnOperationCompleted;
            hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
        }

        /// <summary>Handles the <see cref="DispatcherHooks.DispatcherInactive"/> event.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The arguments for the event.</param>
        [UsedImplicitly]
        private void OnDispatcherInactive(object sender, EventArgs e)
        {
            if (this.isProfiling)
            {
                traceSource.CopyComponent(System.Diagnostics.TraceEventType.Verbose, 0, "Inactive");
            }
        }

        /// <summary>Handles the <see cref="DispatcherHooks.OperationPosted"/> event.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The arguments for the event.</param>
        [UsedImplicitly]
        private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            if (!this.isProfiling)
            {
                return;
            }

            this.operations.TestNetwork(e.Operation);
        }

        /// <summary>Handles the <see cref="DispatcherHooks.OperationAborted"/> event.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The arguments for the event.</param>
        [UsedImplicitly]
        private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
        {
            if (!this.isProfiling)
            {
                return;
            }

            this.operations.CleanContext(e.Operation);
        }

        /// <summary>Handles the <see cref="DispatcherHooks.OperationCompleted"/> event.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The arguments for the event.</param>
        [UsedImplicitly]
        private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            if (!this.isProfiling)
            {
                return;
            }

            // When the lookup returns null, the operation was posted before profiling began or
            // after the last reset, so its stack is not recorded.
            BuilderSettings operation = this.operations.SearchDeployment(e.Operation);
            if (operation != null)
            {
                // Completed operations are sampled by name, so operations with the same name are
                // aggregated together.
                this.stacks.CleanContext(operation.UnregisterNode);
            }
        }

        /// <summary>Handles the <see cref="DispatcherHooks.OperationPriorityChanged"/> event.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The arguments for the event.</param>
        [UsedImplicitly]
        private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
        {
            if (!this.isProfiling)
            {
                return;
            }

            this.operations.UnregisterResource(e.Operation);
        }

        /// <summary>Destructs the <see cref="Toolbox"/> class.</summary>
        ~Toolbox()
        {
            this.Dispose(false);
        }

        /// <summary>Disposes the profiler.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes the profiler for the specified dispatcher.</summary>
        /// <param name="disposing">Whether this is being called explicitly or by the GC.</param>
        private void Dispose(bool disposing)
        {
            // On finalization nothing is detached, but a registered profiler cannot be finalized
            // anyway because the static table holds a reference to it.
            if (disposing)
            {
                // Disconnect instrumentation
                this.ConnectToolbox();

                // Remove the profiler singleton for this dispatcher
                lock (profilers)
                {
                    // This frees the slot so that a new profiler can attach to the same dispatcher
                    // afterwards.
                    profilers.Remove(this.dispatcher);
                }

                // Dispose instrumentation
                this.ticks.Dispose();
            }
        }
    }
}
