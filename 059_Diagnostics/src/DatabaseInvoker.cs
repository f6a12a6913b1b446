/*
 * Profiles a single Dispatcher. A static map, guarded by a lock, allows one instance per
 * Dispatcher. While running, the instance subscribes to the dispatcher's hooks. It forwards each
 * posted, started, aborted, completed and priority-changed operation to a PluginHelper, and passes
 * data from completed operations to a PaneTable built with a threshold. AttachTeltanex starts,
 * ViewPath stops, ReduceDialog clears the collected data and Dispose stops and unregisters. The
 * volatile hooksActive flag makes handlers ignore events during start, stop and reset without
 * unsubscribing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Severity = PRIRORA.Severity;
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
    public class DatabaseInvoker : IDisposable, TextFileTable
    {
        #region Fields
        // Constants
        public const uint currentCategory = 250;

        // Readonly Fields
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("DispatcherProfiler");
        /// <summary>
        /// All access goes through lock (profilers), since lookups can come from any thread.
        /// </summary>
        private static readonly Dictionary<Dispatcher, DatabaseInvoker> profilers = new Dictionary<Dispatcher, DatabaseInvoker>();
        private readonly PaneTable paneTable;
        private readonly PluginHelper operations = new PluginHelper();
        private readonly BookmarkSerializer serializer;
        private readonly Dispatcher profiledDispatcher;

        private volatile bool hooksActive;
        private bool isRunning;
        private bool hasRunSinceReset;
        private DateTime? lastStartTime;
        private DateTime? lastStopTime;
        private DateTime lastResetTime;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Uses the calling thread's Dispatcher, which Dispatcher.CurrentDispatcher creates if the
        /// thread has none, with the default threshold of 250.
        /// </summary>
        public DatabaseInvoker()
            : this(Dispatcher.CurrentDispatcher, currentCategory) { }
        /// <summary>
        /// Sorted by numeric enum value, lowest first.
        /// </summary>
        private static readonly DispatcherPriority[] priorities = (
         from dp in Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>()
         orderby dp // Low to high
         select dp
        ).ToArray();

        public static IEnumerable<DispatcherPriority> OpenWindow { get { return priorities; } }
        public DatabaseInvoker(Dispatcher dispatcher, uint threshold = currentCategory)
        {
            // A second profiler for the same Dispatcher throws ArgumentException before any
            // instance field is set.
            lock (profilers)
            {
                if (profilers.ContainsKey(dispatcher))
                    throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
                profilers[dispatcher] = this;
            }

            profiledDispatcher = dispatcher;
            paneTable = new PaneTable(threshold);
            LastResetTime = DateTime.Now;
            serializer = new BookmarkSerializer(this);
        }
        #endregion Constructors

        #region Static
        public static DatabaseInvoker RegisterProcess
        {
            get
            {
                // Looks up the current thread's dispatcher and returns null when it is not being
                // profiled.
                lock (profilers)
                    return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out var profiler) ? profiler : null;
            }
        }

        public static bool FreeIcon()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // Returns false off the dispatcher's thread, or when no profiler is registered for it.
            // Otherwise the decision is left to TestComponent.
            if (!dispatcher.CheckAccess())
                return false;

            DatabaseInvoker profiler;
            lock (profilers)
            {
                if (!profilers.TryGetValue(dispatcher, out profiler))
                    return false;
            }

            return profiler.TestComponent();
        }
        #endregion

        #region Properties
        #region Public Properties
        public Dispatcher CloneComponent { get { return profiledDispatcher; } }
        internal PaneTable PublishResource { get { return paneTable; } }
        internal PluginHelper ReduceXmlFile { get { return operations; } }
        internal BookmarkSerializer IncreaseActivity { get { return serializer; } }
        /// <summary>
        /// Forwards to the PaneTable's threshold, which starts as the constructor's threshold
        /// argument.
        /// </summary>
        public uint NavigateTemplate
        {
            get { return paneTable.ExtractNetwork; }
            set { paneTable.ExtractNetwork = value; }
        }
        #endregion Public Properties

        #region Private Properties
        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }

        public bool ReduceCommand
        {
            // LastStartTime is set only by AttachTeltanex and never cleared, so this stays true
            // after the first start.
            get { return LastStartTime != null; }
        }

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
        public TimeSpan? SplitPlugin
        {
            get
            {
                var start = LastStartTime;
                if (start == null)
                    return null;

                var stop = LastStopTime;
                // After a stop this is the length of that run. While running it is the time
                // elapsed so far. It is null before the first start.
                return stop != null
                       ? stop - start
                       : DateTime.Now - start;
            }
        }
        public TimeSpan? AddEditor
        {
            get { return DateTime.Now - LastResetTime; }
        }
        #endregion Private Properties
        #endregion Properties

        #region Public Methods
        public bool AttachTeltanex()
        {
            // A second start while running returns false and changes nothing.
            if (IsRunning)
                return false;

            LastStartTime = DateTime.Now;
            LastStopTime = null;
            IsRunning = true;
            HasRunSinceReset = true;

            // Hooks are attached before the flag is set, so events raised in between are ignored.
            HookEvents();
            hooksActive = true;
            PublishResource.RegisterToolbox();

            return true;
        }

        public bool ViewPath()
        {
            if (!IsRunning)
                return false;

            // The flag is cleared before unhooking, so any event still arriving is ignored.
            hooksActive = false;
            UnhookEvents();

            LastStopTime = DateTime.Now;
            IsRunning = false;

            return true;
        }

        public void ReduceDialog()
        {
            // Handlers skip events while the operation list and the PaneTable are being cleared.
            if (IsRunning)
                hooksActive = false;

            ReduceXmlFile.DisposeTemplate();
            PublishResource.BuildGroup();
            LastResetTime = DateTime.Now;

            // When running, HasRunSinceReset stays true, because a run continues into the new
            // period.
            if (IsRunning)
                hooksActive = true;
            else
                HasRunSinceReset = false;
        }

        public bool TestComponent()
        {
            // Finds the outermost frame below the first method named with "InternalRealCall". It
            // returns false when there is none, and otherwise passes "Type.Method" to
            // operations.Publish.AddDrive.
            StackFrame getCaller = MenuItemDesigner.ConnectStream();
            if (getCaller == null)
                return false;

            var frameName = getCaller.AddDrive();
            return operations.Publish.AddDrive(frameName);
        }
        #endregion Public Methods

        #region Private Methods
        void HookEvents()
        {
            Dispatcher dispatcher = CloneComponent;
            DispatcherHooks hooks = dispatcher.Hooks;
            hooks.DispatcherInactive += OnDispatcherInactive;
            hooks.OperationPosted += OnOperationPosted;
            hooks.OperationAborted += OnOperationAborted;
            hooks.OperationStarted += OnOperationStarted;
            hooks.OperationCompleted += OnOperationCompleted;
            hooks.OperationPriorityChanged += OnOperationPriorityChanged;
        }

        void UnhookEvents()
        {
            Dispatcher dispatcher = CloneComponent;
            DispatcherHooks hooks = dispatcher.Hooks;
            hooks.DispatcherInactive -= OnDispatcherInactive;
            hooks.OperationPosted -= OnOperationPosted;
            hooks.OperationAborted -= OnOperationAborted;
            hooks.OperationStarted -= OnOperationStarted;
            hooks.OperationCompleted -= OnOperationCompleted;
            hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
        }

        void OnDispatcherInactive(Object sender, EventArgs e)
        {
            if (!hooksActive)
                return;

            ((TraceSource)trace).TraceEvent(TraceEventType.Verbose, 0, "Inactive");
        }

        void OnOperationPosted(Object sender, DispatcherHookEventArgs e)
        {
            if (!hooksActive)
                return;

            // Every handler checks hooksActive first and then hands the operation to the matching
            // PluginHelper method.
            operations.RegisterToolbox(e.Operation);
        }

        void OnOperationAborted(Object sender, DispatcherHookEventArgs e)
        {
            if (!hooksActive)
                return;

            operations.UnregisterActivator(e.Operation);
        }

        void OnOperationStarted(Object sender, DispatcherHookEventArgs e)
        {
            if (!hooksActive)
                return;

            operations.BuildGroup(e.Operation);
        }

        void OnOperationCompleted(Object sender, DispatcherHookEventArgs e)
        {
            if (!hooksActive)
                return;

            var operation = operations.CopyMemory(e.Operation);
            // A null result skips the PaneTable, and otherwise the operation's ReduceDialog value
            // is passed to it.
            if (operation != null)
                paneTable.CopyMemory(operation.ReduceDialog);
        }

        void OnOperationPriorityChanged(Object sender, DispatcherHookEventArgs e)
        {
            if (!hooksActive)
                return;

            operations.AddDisk(e.Operation);
        }

        ~DatabaseInvoker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(Boolean disposing)
        {
            // Disposing stops profiling, with ViewPath returning false if it was not running. It
            // then frees the Dispatcher for a new profiler and disposes the serializer. The
            // finalizer path does nothing.
            if (disposing)
            {
                ViewPath();
                lock (profilers)
                    profilers.Remove(profiledDispatcher);
                serializer.Dispose();
            }
        }
        #endregion Private Methods
    }
}
