/*
 * Profiles one Dispatcher's operations. A static dictionary maps each Dispatcher to at most one
 * instance; the constructor adds the entry and Dispose removes it. UncheckDatabase attaches
 * handlers to Dispatcher.Hooks and sets listening. The handlers then forward posted, aborted,
 * priority-changed and completed operations to a DomainOptions, and each completed operation's
 * PrintGroup goes into methodLog. ProcessFile detaches the hooks and BuildServer clears the
 * recorded data, while start, stop and reset times feed the duration properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.Diagnostics
{
    public class TeltanexLoader : IDisposable, FunctionProvider
    {
        /// <summary>
        /// Default capacity handed to the DialogSettings method log.
        /// </summary>
        public const uint sessionPosition = 250;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DispatcherProfiler", true);

        /// <summary>
        /// Guarded by locking on the dictionary itself at every access in this class.
        /// </summary>
        static readonly Dictionary<Dispatcher, TeltanexLoader> profilers = new Dictionary<Dispatcher, TeltanexLoader>();

        /// <summary>
        /// Sorted by numeric value, so Invalid comes first and Send last.
        /// </summary>
        static readonly DispatcherPriority[] priorities =
            Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>()
            .OrderBy(priority => priority).ToArray();

        public static IEnumerable<DispatcherPriority> ShowIcon
        {
            get { return priorities; }
        }

        /// <summary>
        /// Returns the profiler registered for the calling thread's dispatcher, or null.
        /// Dispatcher.CurrentDispatcher creates a dispatcher for the thread if it has none.
        /// </summary>
        public static TeltanexLoader ChangeAssembly
        {
            get
            {
                lock (profilers)
                {
                    TeltanexLoader profiler;
                    return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler)
                               ? profiler
                               : null;
                }
            }
        }

        /// <summary>
        /// The dictionary lookup happens under the lock, but ReplaceConnection runs after the lock
        /// is released.
        /// </summary>
        public static bool CheckWindow()
        {
            if (!Dispatcher.CurrentDispatcher.CheckAccess())
                return false;

            TeltanexLoader profiler;
            lock (profilers)
            {
                if (!profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
                    return false;
            }

            return profiler.ReplaceConnection();
        }

        public Dispatcher DeployBuilder
        {
            get { return dispatcher; }
        }

        internal DialogSettings BuildCondition
        {
            get { return methodLog; }
        }

        internal DomainOptions DisposeMemory
        {
            get { return operations; }
        }

        readonly DomainOptions operations = new DomainOptions();

        internal ContextResolver SaveStream
        {
            get { return resolver; }
        }

        /// <summary>
        /// Forwards directly to the method log's ProcessTeltanex value.
        /// </summary>
        public uint RemoveCondition
        {
            get { return methodLog.ProcessTeltanex; }
            set { methodLog.ProcessTeltanex = value; }
        }

        private readonly DialogSettings methodLog;
        private readonly ContextResolver resolver;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Kept separate from isRunning so BuildServer can pause recording without detaching the
        /// hooks. It is volatile because the hook handlers read it.
        /// </summary>
        private volatile bool listening;
        private bool isRunning;

        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }

        /// <summary>
        /// True once profiling has started at least once, because LastStartTime is only ever set,
        /// never cleared.
        /// </summary>
        public bool SelectPartition
        {
            get { return LastStartTime.HasValue; }
        }

        bool hasRunSinceReset;
        public bool HasRunSinceReset
        {
            get { return hasRunSinceReset; }
            private set { hasRunSinceReset = value; }
        }

        DateTime? lastStartTime;
        public DateTime? LastStartTime
        {
            get { return lastStartTime; }
            private set { lastStartTime = value; }
        }

        DateTime? lastStopTime;
        public DateTime? LastStopTime
        {
            get { return lastStopTime; }
            private set { lastStopTime = value; }
        }

        DateTime lastResetTime;
        public DateTime LastResetTime
        {
            get { return lastResetTime; }
            private set { lastResetTime = value; }
        }

        /// <summary>
        /// While running, this measures up to now. For example, a start at 10:00:00 and a stop at
        /// 10:00:30 give 30 seconds.
        /// </summary>
        public TimeSpan? FreeServer
        {
            get
            {
                var start = LastStartTime;
                if (start == null)
                    return null;
                var stop = LastStopTime;
                return stop == null
                           ? DateTime.Now - start.Value
                           : stop.Value - start.Value;
            }
        }

        public TimeSpan? UnregisterImage
        {
            get { return DateTime.Now - LastResetTime; }
        }

        /// <summary>
        /// Returns false if already running. Otherwise it stamps the times and sets the flags,
        /// attaches the hooks, and only then enables listening before calling ToggleDevice.
        /// </summary>
        public bool UncheckDatabase()
        {
            if (IsRunning)
                return false;

            LastStartTime = DateTime.Now;
            LastStopTime = null;

            IsRunning = true;
            HasRunSinceReset = true;

            AttachHooks();
            listening = true;
            BuildCondition.ToggleDevice();
            return true;
        }

        /// <summary>
        /// Listening is cleared before the hooks detach, so any handler that still fires returns
        /// early.
        /// </summary>
        public bool ProcessFile()
        {
            if (!IsRunning)
                return false;

            listening = false;
            DetachHooks();
            LastStopTime = DateTime.Now;

            IsRunning = false;
            return true;
        }

        /// <summary>
        /// Clears both data stores, pausing listening during the clear if running. When stopped, it
        /// also marks that no run has happened since this reset.
        /// </summary>
        public void BuildServer()
        {
            if (IsRunning)
                listening = false;

            DisposeMemory.ShowXmlFile();
            BuildCondition.PrintGroup();

            LastResetTime = DateTime.Now;

            if (IsRunning)
                listening = true;
            else
                HasRunSinceReset = false;
        }

        /// <summary>
        /// Returns false when JoinEmulator yields no frame. Otherwise it checks the frame's
        /// OrderStore name against operations.HideActivity.
        /// </summary>
        public bool ReplaceConnection()
        {
            var frame = LineHelper.JoinEmulator();
            if (frame == null)
                return false;

            string methodName = frame.OrderStore();
            return operations.HideActivity.OrderStore(methodName);
        }

        public TeltanexLoader()
            : this(Dispatcher.CurrentDispatcher, sessionPosition)
        {
        }

        /// <summary>
        /// Registration comes first and throws ArgumentException if the dispatcher already has a
        /// profiler, so a second instance for the same dispatcher is never built.
        /// </summary>
        public TeltanexLoader(Dispatcher dispatcher, uint capacity = sessionPosition)
        {
            lock (profilers)
            {
                if (profilers.ContainsKey(dispatcher))
                    throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
                profilers[dispatcher] = this;
            }

            this.dispatcher = dispatcher;
            methodLog = new DialogSettings(capacity);
            LastResetTime = DateTime.Now;
            resolver = new ContextResolver(this);
        }

        /// <summary>
        /// Must subscribe exactly the handlers that DetachHooks removes.
        /// </summary>
        private void AttachHooks()
        {
            var hooks = DeployBuilder.Hooks;

            hooks.DispatcherInactive += OnDispatcherInactive;
            hooks.OperationPosted += OnOperationPosted;
            hooks.OperationAborted += OnOperationAborted;
            hooks.OperationCompleted += OnOperationCompleted;
            hooks.OperationPriorityChanged += OnOperationPriorityChanged;
        }

        private void DetachHooks()
        {
            var hooks = DeployBuilder.Hooks;

            hooks.DispatcherInactive -= OnDispatcherInactive;
            hooks.OperationPosted -= OnOperationPosted;
            hooks.OperationAborted -= OnOperationAborted;
            hooks.OperationCompleted -= OnOperationCompleted;
            hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
        }

        private void OnDispatcherInactive(object sender, EventArgs e)
        {
            // Writes a Verbose "Inactive" event only while listening.
            if (listening)
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Verbose, 0, "Inactive");
        }

        private void OnOperationPosted(object sender,
                                  DispatcherHookEventArgs e)
        {
            if (!listening)
                return;
            operations.ProcessTeltanex(e.Operation);
        }

        private void OnOperationAborted(object sender,
                                DispatcherHookEventArgs e)
        {
            if (!listening)
                return;

            operations.AllocateCommand(e.Operation);
        }

        private void OnOperationCompleted(object sender,
                                      DispatcherHookEventArgs e)
        {
            if (!listening)
                return;

            // Only operations for which ToggleDevice returns data have their name added to the
            // method log.
            var operationData = operations.ToggleDevice(e.Operation);
            if (operationData != null)
                methodLog.LoadClient(operationData.PrintGroup);
        }

        private void OnOperationPriorityChanged(object sender,
                                      DispatcherHookEventArgs e)
        {
            if (!listening)
                return;

            operations.RegisterMenu(e.Operation);
        }

        ~TeltanexLoader()
        {
            // Dispose(false) returns at once, so finalization neither stops profiling nor
            // unregisters.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops profiling, removes the dispatcher entry so a new profiler can attach, then
        /// disposes the resolver.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            ProcessFile();

            lock (profilers)
                profilers.Remove(dispatcher);

            resolver.Dispose();
        }
    }
}
