using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics {
  /// <summary>
  /// Tool for viewing information about past and present wpf dispatcher operations
  /// </summary>
  public class SymbolConverter : IDisposable, ConfigCollection {
    private readonly DockingPaneEventArgs operationsMonitor = new DockingPaneEventArgs();

    public SymbolConverter()
        : this(Dispatcher.CurrentDispatcher) {
    }

    /// <summary>
    /// to be attached to specified dispatcher.
    /// </summary>
    /// <param name="dispatcher">dispatcher to be profiled</param>
    /// <param name="maxHistory">Maximum number of dispatcher operations to remember</param>
    public SymbolConverter(Dispatcher dispatcher, uint maxHistory = categorySet) {
      // Only one profiler may be attached to each dispatcher, and the static map is shared across
      // threads.
      lock (profilers) {
        if (profilers.ContainsKey(dispatcher)) {
          throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
        }

        profilers[dispatcher] = this;
      }

      this.dispatcher = dispatcher;
      activityHistory = new RegistryProvider(maxHistory);
      LastResetTime = DateTime.Now;

      timerMonitor = new SelectionDesigner(this);
    }

    static SymbolConverter() {
      traceSource = SeverityTraceSource.ListTreeNode<SymbolConverter>(true);

      profilers = new Dictionary<Dispatcher, SymbolConverter>();

      var priorities = Enum.GetValues(typeof (DispatcherPriority))
          .Cast<DispatcherPriority>();
      // Sorted once here so callers get priorities in ascending order without paying for
      // Enum.GetValues each time.
      allPriorities = priorities.OrderBy(p => p).ToArray();
    } // SymbolConverter

    /// <summary>
    /// Gets all dispatcher priorities in ascending order.
    /// </summary>
    public static IEnumerable<DispatcherPriority> FormatOptions {
      get { return allPriorities; }
    }

    /// <summary>
    /// Returns the default profiler attached to the current thread's dispatcher or
    /// null if no profiler has been attached 
    /// </summary>
    public static SymbolConverter ConnectFunction {
      get {
        SymbolConverter profiler;
        lock (profilers) {
          return profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler)
                     ? profiler
                     : null;
        }
      }
    }

    public static bool FindMemory() {
      // Only succeeds on a thread that owns its current dispatcher.
      if (!Dispatcher.CurrentDispatcher.CheckAccess()) {
        return false;
      }

      SymbolConverter profiler;
      lock (profilers) {
        if (!profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler)) {
          return false;
        }
      }
      // The lock is released before this call, so the monitor update does not run inside the
      // profiler map lock.
      return profiler.DeployClient();
    }

    public Dispatcher UncheckDrive {
      get { return dispatcher; }
    }

    /// <summary>
    /// Gets the activity history
    /// </summary>
    internal RegistryProvider SelectComponent {
      get { return activityHistory; }
    }

    internal DockingPaneEventArgs EnableTextFile {
      get { return operationsMonitor; }
    }

    internal SelectionDesigner SplitTreeNode {
      get { return timerMonitor; }
    }

    public uint CopyMethod {
      get { return activityHistory.DisconnectPlugin; }
      set { activityHistory.DisconnectPlugin = value; }
    }

    public bool IsRunning {
      get { return isRunning; }
      private set { isRunning = value; }
    } // IsRunning

    /// <summary>
    /// Gets whether dispatcher profiling has ever been started
    /// </summary>
    public bool FreeCondition {
      get { return LastStartTime != null; }
    }

    /// <summary>
    /// Gets whether dispatcher profiling has been started  (since the last data reset)
    /// </summary>
    public bool HasRunSinceReset {
      get { return hasRunSinceReset; }
      private set { hasRunSinceReset = value; }
    } // HasRunSinceReset

    public DateTime? LastStartTime {
      get { return lastStartTime; }
      private set { lastStartTime = value; }
    } // LastStartTime

    public DateTime? LastStopTime {
      get { return lastStopTime; }
      private set { lastStopTime = value; }
    } // LastStopTime

    public DateTime LastResetTime {
      get { return lastResetTime; }
      private set { lastResetTime = value; }
    } // LastResetTime

    public TimeSpan? ExitPane {
      get {
        DateTime? min = LastStartTime;
        if (min == null) {
          return null;
        }

        DateTime? max = LastStopTime;
        // While running, the duration is measured up to now; after a stop it is fixed at the stop
        // time.
        return max == null
                   ? DateTime.Now - min.Value
                   : max.Value - min.Value;
      }
    }

    public TimeSpan? UnregisterTeltanex {
      get { return DateTime.Now - LastResetTime; }
    }

    /// <summary>
    /// Starts the profiling hooks if appropriate.
    /// </summary>
    public bool DeployForm() {
      if (IsRunning) {
        return false;
      }

      // Timestamps and flags are set before the hooks go in, so events that arrive early see a
      // consistent running state.
      LastStartTime = DateTime.Now;
      LastStopTime = null;

      IsRunning = true;
      HasRunSinceReset = true;

      HookDispatcher();

      // Tracing is enabled only after hooking; the event handlers ignore events until this flag is
      // set.
      dispatcherTraceEnabled = true;

      SelectComponent.ViewOptions();

      return true;
    }

    /// <summary>
    /// Stops the profiling hooks if appropriate.
    /// </summary>
    public bool PublishAction() {
      if (!IsRunning) {
        return false;
      }

      // Tracing is turned off before unhooking, so handlers that are still in flight drop their
      // events.
      dispatcherTraceEnabled = false;

      UnhookDispatcher();

      LastStopTime = DateTime.Now;
      IsRunning = false;

      return true;
    }

    /// <summary>
    /// Clears all existsing profiling data.
    /// </summary>
    public void AllocateFile() {
      // Collection is paused during the clear, so events are not added to half-cleared data while
      // running.
      if (IsRunning) {
        dispatcherTraceEnabled = false;
      }

      EnableTextFile.DisconnectPlugin();
      SelectComponent.DeployAddin();

      LastResetTime = DateTime.Now;

      if (IsRunning) {
        dispatcherTraceEnabled = true;
      } else {
        // Once the data is cleared and profiling is stopped, nothing has been recorded since this
        // reset.
        HasRunSinceReset = false;
      }
    }

    public bool DeployClient() {
      var caller = Assembly.PublishAssembly();
      if (caller == null) {
        return false;
      }

      string path = caller.ReplaceControl();

      // Adds a call-stack monitor for the caller's path; it returns false if an equal monitor
      // already exists.
      return operationsMonitor.CleanForm.ReplaceControl(path);
    }

    private void HookDispatcher() {
      DispatcherHooks hooks = UncheckDrive.Hooks;

      hooks.DispatcherInactive += InactiveRaised;
      hooks.OperationPosted += OperationPostedRaised;
      hooks.OperationAborted += OperationAbortedRaised;
      hooks.OperationCompleted += OperationCompletedRaised;
      hooks.OperationPriorityChanged += OperationPriorityChangedRaised;
    } // HookDispatcher

    private void UnhookDispatcher() {
      DispatcherHooks hooks = UncheckDrive.Hooks;

      hooks.DispatcherInactive -= InactiveRaised;
      hooks.OperationPosted -= OperationPostedRaised;
      hooks.OperationAborted -= OperationAbortedRaised;
      hooks.OperationCompleted -= OperationCompletedRaised;
      hooks.OperationPriorityChanged -= OperationPriorityChangedRaised;
    } // UnhookDispatcher

    private void InactiveRaised(object sender, EventArgs e) {
      if (dispatcherTraceEnabled) {
        ((TraceSource) traceSource).TraceEvent(TraceEventType.Verbose, 0, "Inactive");
      }
    } // InactiveRaised

    private void OperationPostedRaised(object sender, DispatcherHookEventArgs e) {
      if (!dispatcherTraceEnabled) {
        return;
      }

      operationsMonitor.RebuildStream(e.Operation);
    } // OperationPostedRaised

    private void OperationAbortedRaised(object sender, DispatcherHookEventArgs e) {
      if (!dispatcherTraceEnabled) {
        return;
      }

      operationsMonitor.DeployAddin(e.Operation);
    } // OperationAbortedRaised

    private void OperationCompletedRaised(object sender, DispatcherHookEventArgs e) {
      if (!dispatcherTraceEnabled) {
        return;
      }

      // Only operations that were seen being posted have an activity, so completions of earlier
      // posts are skipped.
      TemplateService activity = operationsMonitor.UncheckActivity(e.Operation);
      if (activity != null) {
        activityHistory.JoinNode(activity.JoinNode);
      }
    } // OperationCompletedRaised

    private void OperationPriorityChangedRaised(object sender, DispatcherHookEventArgs e) {
      if (!dispatcherTraceEnabled) {
        return;
      }

      operationsMonitor.ViewOptions(e.Operation);
    } // OperationPriorityChangedRaised

    ~SymbolConverter() {
      Dispose(false);
    } //Dispose

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    } //Dispose

    private void Dispose(bool disposing) {
      // The finalizer does nothing here; stopping, unregistering and timer cleanup happen only on
      // an explicit Dispose.
      if (disposing) {
        PublishAction();

        lock (profilers) {
          // Removing the entry lets a new profiler attach to the same dispatcher.
          profilers.Remove(dispatcher);
        }

        timerMonitor.Dispose();
      }
    } // Dispose

    /// <summary>
    /// Maximum number of dispatcher operations to collect
    /// </summary>
    public const uint categorySet = 250;

    private static readonly SeverityTraceSource traceSource;

    /// <summary>
    /// Dictionary of attached profilers indexed against the dispatcher they are attached to.
    /// </summary>
    private static readonly Dictionary<Dispatcher, SymbolConverter> profilers;

    /// <summary>
    /// static array of dispatcher priorities to avoid cost of Enum.GetValues
    /// </summary>
    private static readonly DispatcherPriority[] allPriorities;

    /// <summary>
    /// Contains the list of all dispatcher operations thjat have been executed.
    /// </summary>
    private readonly RegistryProvider activityHistory;

    /// <summary>
    /// Contains the list of all dispatcher timers that have been initialized.
    /// </summary>
    private readonly SelectionDesigner timerMonitor;

    /// <summary>
    /// The dispatcher instance we're attaching to.
    /// </summary>
    private readonly Dispatcher dispatcher;

    /// <summary>
    /// Whether the WPF diagnostic hooks are currently enabled
    /// </summary>
    private volatile bool dispatcherTraceEnabled;

    /// <summary>
    /// Whether or not the profiler is running.
    /// </summary>
    private bool isRunning;

    /// <summary>
    /// Whether or not the profiler has been started since the last data clear
    /// </summary>
    private bool hasRunSinceReset;

    /// <summary>
    /// Time profiling was started last
    /// </summary>
    private DateTime? lastStartTime;

    /// <summary>
    /// Time profiling was stopped last
    /// </summary>
    private DateTime? lastStopTime;

    /// <summary>
    /// Time dispatcher information was last clear
    /// </summary>
    private DateTime lastResetTime;
  }
}
