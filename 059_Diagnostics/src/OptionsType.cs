/*
 * A WPF dispatcher profiler. Each Dispatcher can have only one instance, registered in a static
 * lock-guarded map. RegisterTemplate subscribes to the dispatcher's hooks and DisconnectStub
 * removes them. Every hook handler first checks hooksEnabled, then routes posted,
 * priority-changed, aborted and completed operations into the PageConverter. The PageConverter
 * keeps an EditorSettings per operation, and the names of completed operations go to
 * ProjectSettings. ClearPackage wipes the collected data and restarts the reset clock, pausing the
 * hooks meanwhile, while the start, stop and reset times describe profiling sessions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    public class OptionsType : IDisposable, NodeAttribute
    {
        /// <summary>
        /// Same value as the default capacity used by both constructors.
        /// </summary>
        public const uint lastLine = 250U;
        private static readonly SeverityTraceSource Tracer = SeverityTraceSource.ChangePath<OptionsType>(true);
        /// <summary>
        /// Keyed by Dispatcher; registering a second profiler for the same dispatcher throws in the
        /// constructor.
        /// </summary>
        private static readonly Dictionary<Dispatcher, OptionsType> Profilers = new Dictionary<Dispatcher, OptionsType>();
        private static readonly DispatcherPriority[] SortedPriorities;
        private readonly ProjectSettings settings;
        private readonly StubEditor stubEditor;
        private readonly Dispatcher dispatcher;
        private readonly PageConverter operations = new PageConverter();
        private volatile bool hooksEnabled;
        private bool isRunning;
        private bool hasRunSinceReset;
        private DateTime? lastStartTime;
        private DateTime? lastStopTime;
        private DateTime lastResetTime;

        static OptionsType()
        {
            IEnumerable<DispatcherPriority> priorities = Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>();
            // Sorted by numeric value, so Invalid comes first and Send last.
            SortedPriorities = priorities.OrderBy(priority => priority).ToArray();
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the calling thread and is created if that thread
        /// has none yet.
        /// </summary>
        public OptionsType()
            : this(Dispatcher.CurrentDispatcher, 250U)
        {
        }

        public OptionsType(Dispatcher dispatcher, uint capacity = 250U)
        {
            lock (Profilers)
            {
                // Registration happens before any field is set, so a duplicate throws without
                // building anything.
                if (Profilers.ContainsKey(dispatcher))
                    throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
                Profilers[dispatcher] = this;
            }

            this.dispatcher = dispatcher;
            // The capacity is handed to ProjectSettings and can be read or changed later through
            // BatchBuildProcess.
            settings = new ProjectSettings(capacity);
            LastResetTime = DateTime.Now;
            stubEditor = new StubEditor(this);
        }

        public static IEnumerable<DispatcherPriority> SelectDrive
        {
            get
            {
                return SortedPriorities;
            }
        }

        public static OptionsType EditImage
        {
            get
            {
                OptionsType profiler;
                OptionsType result;
                lock (Profilers)
                    result = Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler) ? profiler : null;
                return result;
            }
        }

        public static bool CheckView()
        {
            // Returns false when no profiler is registered for the calling thread's dispatcher.
            // The lock is released before FormatQueue runs.
            if (!Dispatcher.CurrentDispatcher.CheckAccess())
                return false;
            OptionsType profiler;
            lock (Profilers)
            {
                if (!Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
                    return false;
            }
            return profiler.FormatQueue();
        }

        public Dispatcher ResolveMethod
        {
            get
            {
                return dispatcher;
            }
        }

        internal ProjectSettings EditTreeNode
        {
            get
            {
                return settings;
            }
        }

        internal PageConverter AllocateForm
        {
            get
            {
                return operations;
            }
        }

        internal StubEditor EditBitmap
        {
            get
            {
                return stubEditor;
            }
        }

        public uint BatchBuildProcess
        {
            get
            {
                return settings.IncreaseLine;
            }
            set
            {
                settings.IncreaseLine = value;
            }
        }

        public bool IsRunning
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

        public bool CopyStore
        {
            get
            {
                // RegisterTemplate sets LastStartTime and nothing here clears it, so this stays
                // true after the first start, even once profiling is stopped.
                return LastStartTime.HasValue;
            }
        }

        public bool HasRunSinceReset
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

        public TimeSpan? NavigateTeltanex
        {
            get
            {
                // If profiling never started, this is null. If it stopped, it is the stop time
                // minus the start time. While running, it is now minus the start time, so a
                // session started 5 s ago reports 5 s.
                DateTime? start = LastStartTime;
                if (!start.HasValue)
                    return new TimeSpan?();
                DateTime? stop = LastStopTime;
                return new TimeSpan?(stop.HasValue ? stop.Value - start.Value : DateTime.Now - start.Value);
            }
        }

        public TimeSpan? ReduceMethod
        {
            get
            {
                return new TimeSpan?(DateTime.Now - LastResetTime);
            }
        }

        public bool RegisterTemplate()
        {
            // Returns false if profiling is already running. Otherwise it stamps the start, clears
            // the stop time, subscribes the hooks, enables them, and then calls EditClient on the
            // settings.
            if (IsRunning)
                return false;
            LastStartTime = new DateTime?(DateTime.Now);
            LastStopTime = new DateTime?();
            IsRunning = true;
            HasRunSinceReset = true;
            Hook();
            // Set only after Hook, so the handlers start recording once every subscription is in
            // place.
            hooksEnabled = true;
            EditTreeNode.EditClient();
            return true;
        }

        public bool DisconnectStub()
        {
            if (!IsRunning)
                return false;
            // Disabled before unhooking, so any handler call that still arrives returns early.
            hooksEnabled = false;
            Unhook();
            LastStopTime = new DateTime?(DateTime.Now);
            IsRunning = false;
            return true;
        }

        public void ClearPackage()
        {
            // Recording is paused while the operation data and settings are cleared, so no events
            // land in a half-cleared state.
            if (IsRunning)
                hooksEnabled = false;
            AllocateForm.IncreaseLine();
            EditTreeNode.FindConfig();
            LastResetTime = DateTime.Now;
            if (IsRunning)
            {
                hooksEnabled = true;
            }
            else
            {
                // Once a reset happens while stopped, nothing counts as having run since that
                // reset.
                HasRunSinceReset = false;
            }
        }

        public bool FormatQueue()
        {
            StackFrame frame = PathList.DisposeWindow();
            // When no frame is found this returns false. Otherwise the frame's "Type.Method" name
            // is passed to the monitor list.
            if (frame == null)
                return false;
            string methodName = ClientInvoker.BatchBuildActivator(frame);
            return operations.CheckFile.BatchBuildActivator(methodName);
        }

        private void Hook()
        {
            DispatcherHooks hooks = ResolveMethod.Hooks;
            hooks.DispatcherInactive += new EventHandler(OnDispatcherInactive);
            hooks.OperationPosted += new DispatcherHookEventHandler(OnOperationPosted);
            hooks.OperationAborted += new DispatcherHookEventHandler(OnOperationAborted);
            hooks.OperationCompleted += new DispatcherHookEventHandler(OnOperationCompleted);
            hooks.OperationPriorityChanged += new DispatcherHookEventHandler(OnOperationPriorityChanged);
        }

        private void Unhook()
        {
            DispatcherHooks hooks = ResolveMethod.Hooks;
            hooks.DispatcherInactive -= new EventHandler(OnDispatcherInactive);
            hooks.OperationPosted -= new DispatcherHookEventHandler(OnOperationPosted);
            hooks.OperationAborted -= new DispatcherHookEventHandler(OnOperationAborted);
            hooks.OperationCompleted -= new DispatcherHookEventHandler(OnOperationCompleted);
            hooks.OperationPriorityChanged -= new DispatcherHookEventHandler(OnOperationPriorityChanged);
        }

        private void OnDispatcherInactive(object sender, EventArgs e)
        {
            if (!hooksEnabled)
                return;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
        }

        private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            if (!hooksEnabled)
                return;
            operations.ViewTextFile(e.Operation);
        }

        private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
        {
            if (!hooksEnabled)
                return;
            operations.FindConfig(e.Operation);
        }

        private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            if (!hooksEnabled)
                return;
            // Returns null for operations posted before the hooks were enabled or dropped by a
            // reset, so those are skipped.
            EditorSettings info = operations.DisposeActivator(e.Operation);
            if (info == null)
                return;
            settings.NavigateActivator(info.NavigateActivator);
        }

        private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
        {
            if (!hooksEnabled)
                return;
            operations.EditClient(e.Operation);
        }

        ~OptionsType()
        {
            // Does nothing in practice, because Dispose(false) returns at once.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            // Stops first so the hooks are detached before the dispatcher is unregistered and the
            // StubEditor is disposed.
            DisconnectStub();
            lock (Profilers)
                Profilers.Remove(dispatcher);
            stubEditor.Dispose();
        }
    }
}
