using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Monitors the Dispatcher for unresponsiveness due to high-priority operations.
  /// </summary>
  public class ActivityEventArgs : IDisposable, VectorType
  {
    #region Constants

    /// <summary>
    /// The default unresponsiveness threshold in milliseconds.
    /// </summary>
    public const uint currentData = 250;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Constructor for use on the Dispatcher thread.
    /// </summary>
    public ActivityEventArgs()
      : this(Dispatcher.CurrentDispatcher)
    {
    }

    private volatile bool collecting;
    private readonly Dispatcher dispatcher;
    private readonly PluginAttribute methodCallProfiler;
    private readonly TeltanexSite autoResetter;
    private readonly AspectSerializer operationsTracker = new AspectSerializer();
    private bool isRunning;
    private bool hasRunSinceReset;
    private DateTime? lastStartTime;
    private DateTime? lastStopTime;
    private DateTime lastResetTime;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="dispatcher">The Dispatcher to which profiling shall be attached.</param>
    /// <param name="unresponsiveMilliseconds">The unresponsiveness threshold in milliseconds. If exceeded,
    /// the offending operation is logged.</param>
    public ActivityEventArgs(Dispatcher dispatcher, uint unresponsiveMilliseconds = ActivityEventArgs.currentData)
    {
      // Asserts that a dispatcher is given before it is used as a dictionary key; Dictionary
      // throws on a null key.
      Utils.DirectoryLayout.CloneServer(dispatcher != null);

      // Only one profiler per dispatcher: registration happens first, and a second constructor
      // call for the same dispatcher throws before changing any state.
      lock (Profilers)
      {
        if (Profilers.ContainsKey(dispatcher))
          throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");

        // The profiler is registered before its fields are assigned, so a concurrent TestAddin
        // lookup can return an instance that is not fully built yet.
        Profilers[dispatcher] = this;
      }

      this.dispatcher = dispatcher;

      this.methodCallProfiler = new PluginAttribute(unresponsiveMilliseconds);
      this.LastResetTime = DateTime.Now;

      this.autoResetter = new TeltanexSite(this);
    }

    #endregion

    #region Fields

    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
      "DispatcherProfiler");

    private static readonly Dictionary<Dispatcher, ActivityEventArgs> Profilers =
      new Dictionary<Dispatcher, ActivityEventArgs>();

    /// <summary>
    /// Sorted by numeric value, so Inactive and Invalid, having the lowest values, come first.
    /// </summary>
    private static readonly DispatcherPriority[] OrderedPriorities =
      Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>().OrderBy(priority => priority).
        ToArray();

    #endregion

    #region Public Interface

    /// <summary>
    /// <see cref="System.Windows.Threading.DispatcherPriority"/> values ordered from lowest to highest.
    /// </summary>
    public static IEnumerable<DispatcherPriority> UncheckBookmark
    {
      get
      {
        return OrderedPriorities;
      }
    }

    /// <summary>
    /// Returns the profiler attached to the current thread's Dispatcher, or null if there is none.
    /// </summary>
    public static ActivityEventArgs TestAddin
    {
      get
      {
        lock (Profilers)
        {
          ActivityEventArgs o;
          // Dispatcher.CurrentDispatcher creates a dispatcher for a thread that has none, so
          // calling this from such a thread gets a new dispatcher and returns null.
          return Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out o) ? o : null;
        }
      }
    }

    /// <summary>
    /// Calls <see cref="ToggleToolbar"/> on the profiler of the current thread's Dispatcher.
    /// </summary>
    /// <returns>The result of <see cref="ToggleToolbar"/>; false if no profiler is attached.</returns>
    public static bool RemoveAspect()
    {
      // CurrentDispatcher always belongs to the calling thread, so this check passes whenever it
      // is reached.
      if (!Dispatcher.CurrentDispatcher.CheckAccess())
        return false;

      ActivityEventArgs profiler;
      // The lock covers only the lookup; the profiler runs outside it so other threads are not
      // blocked meanwhile.
      lock (Profilers)
      {
        if (!Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
          return false;
      }

      return profiler.ToggleToolbar();
    }

    /// <summary>
    /// The Dispatcher being profiled.
    /// </summary>
    public Dispatcher Dispatcher
    {
      get
      {
        return this.dispatcher;
      }
    }

    internal PluginAttribute MethodCallProfiler
    {
      get
      {
        return this.methodCallProfiler;
      }
    }

    internal AspectSerializer OperationsTracker
    {
      get
      {
        return this.operationsTracker;
      }
    }

    internal TeltanexSite AutoResetter
    {
      get
      {
        return this.autoResetter;
      }
    }

    /// <summary>
    /// The unresponsiveness threshold in milliseconds. If exceeded,
    /// the offending operation is logged.
    /// </summary>
    public uint RebuildEmulator
    {
      get
      {
        return this.MethodCallProfiler.ToggleDrive;
      }
      set
      {
        this.MethodCallProfiler.ToggleDrive = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether profiling is running.
    /// </summary>
    public bool IsRunning
    {
      get
      {
        return this.isRunning;
      }

      private set
      {
        this.isRunning = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether profiling has been started at least once.
    /// </summary>
    public bool JoinWindow
    {
      get
      {
        return this.LastStartTime.HasValue;
      }
    }

    /// <summary>
    /// Gets a value indicating whether profiling has been run at least once since the last reset.
    /// </summary>
    public bool HasRunSinceReset
    {
      get
      {
        return this.hasRunSinceReset;
      }

      private set
      {
        this.hasRunSinceReset = value;
      }
    }

    /// <summary>
    /// The timestamp of the last profiling period's start.
    /// </summary>
    public DateTime? LastStartTime
    {
      get
      {
        return this.lastStartTime;
      }

      private set
      {
        this.lastStartTime = value;
      }
    }

    /// <summary>
    /// The timestamp of the last profiling period's end. If still active, this is currently null.
    /// </summary>
    public DateTime? LastStopTime
    {
      get
      {
        return this.lastStopTime;
      }

      private set
      {
        this.lastStopTime = value;
      }
    }

    /// <summary>
    /// The timestamp of the last profiling reset.
    /// </summary>
    public DateTime LastResetTime
    {
      get
      {
        return this.lastResetTime;
      }

      private set
      {
        this.lastResetTime = value;
      }
    }

    /// <summary>
    /// The timespan of the profiling period.
    /// </summary>
    public TimeSpan? FreeLine
    {
      get
      {
        var lastStartTime = this.LastStartTime;
        if (lastStartTime == null)
          return null;

        var lastStopTime = this.LastStopTime;
        // Measures up to now while running and up to the stop time once stopped.
        return lastStopTime.HasValue ? lastStopTime - lastStartTime : DateTime.Now - lastStartTime;
      }
    }

    /// <summary>
    /// The timespan since the last reset.
    /// </summary>
    public TimeSpan? CloneControl
    {
      get
      {
        return DateTime.Now - this.LastResetTime;
      }
    }

    /// <summary>
    /// Starts the profiling operation.
    /// </summary>
    /// <returns>True if started now, false if already running.</returns>
    /// <remarks>Pending operations are not tracked, so any pending operations before the call to
    /// Start() that are still pending after the call to start may not be reflected in stats.</remarks>
    public bool FreeAssembly()
    {
      if (this.IsRunning)
        return false;

      // LastStopTime is cleared so FreeLine measures the new period and not the time up to the
      // previous stop.
      this.LastStartTime = DateTime.Now;
      this.LastStopTime = null;
      this.IsRunning = true;
      this.HasRunSinceReset = true;

      // Hooks are attached before collection is enabled; events that arrive in between are ignored
      // by the collecting check.
      this.Hook();

      this.collecting = true; // enable collection

      this.MethodCallProfiler.AddConnection();

      return true;
    }

    /// <summary>
    /// Stops the profiling operation.
    /// </summary>
    /// <returns>True if stopped now, false if not running.</returns>
    public bool ProcessSymbol()
    {
      if (!this.IsRunning)
        return false;

      // Collection is turned off before unhooking so that events still being delivered are
      // ignored.
      this.collecting = false; // disable collection

      this.Unhook();

      this.MethodCallProfiler.ExitStub();

      this.LastStopTime = DateTime.Now;
      this.IsRunning = false;

      return true;
    }

    /// <summary>
    /// Resets the collected statistics.
    /// </summary>
    /// <remarks>If the operation is not running, <see cref="HasRunSinceReset"/> is set
    /// to false.</remarks>
    public void ConnectTreeNode()
    {
      //pause all activities, so the reset time is accurate
      if (this.IsRunning)
        this.collecting = false; // disable collection

      this.OperationsTracker.OpenProject();
      this.MethodCallProfiler.HideSymbol();

      this.LastResetTime = DateTime.Now;

      if (this.IsRunning)
        this.collecting = true; // re-enable collection
      else
        this.HasRunSinceReset = false;
    }

    /// <summary>
    /// Passes the calling method, found below the interpreter call on the stack, to the operations tracker.
    /// </summary>
    /// <returns>The tracker's result; false if no calling frame was found.</returns>
    public bool ToggleToolbar()
    {
      StackFrame sf = ProjectDictionary.RemovePlugin();

      if (sf == null)
        return false;

      string method = DialogOptions.ProcessToolbar(sf);
      // The method name is taken from the outermost frame above the interpreter call.
      return this.OperationsTracker.ChangeToolbox.ViewTeltanex(method);
    }

    private void Hook()
    {
      DispatcherHooks hooks = this.Dispatcher.Hooks;

      hooks.DispatcherInactive += OnDispatcherInactive;
      hooks.OperationPosted += OnOperationPosted;
      hooks.OperationAborted += OnOperationAborted;
      hooks.OperationStarted += OnOperationStarted;
      hooks.OperationCompleted += OnOperationCompleted;
      hooks.OperationPriorityChanged += OnOperationPriorityChanged;
    }

    private void Unhook()
    {
      DispatcherHooks hooks = this.Dispatcher.Hooks;

      hooks.DispatcherInactive -= OnDispatcherInactive;
      hooks.OperationPosted -= OnOperationPosted;
      hooks.OperationAborted -= OnOperationAborted;
      hooks.OperationStarted -= OnOperationStarted;
      hooks.OperationCompleted -= OnOperationCompleted;
      hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
    }

    private void OnDispatcherInactive(object sender, EventArgs e)
    {
      // Checking the switch first avoids building the trace event when Verbose tracing is off.
      if (this.collecting && ((System.Diagnostics.TraceSource)Tracer).Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
        ((System.Diagnostics.TraceSource)Tracer).TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Inactive");
    }

    private void OnOperationPosted(object sender,
      DispatcherHookEventArgs e)
    {
      if (!this.collecting)
        return;

      this.OperationsTracker.AddConnection(e.Operation);
    }

    private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
    {
      if (!this.collecting)
        return;

      this.OperationsTracker.RebuildDialog(e.Operation);
    }

    private void OnOperationStarted(object sender, DispatcherHookEventArgs e)
    {
      if (!this.collecting)
        return;

      this.OperationsTracker.HideSymbol(e.Operation);
    }

    private void OnOperationCompleted(object sender,
      DispatcherHookEventArgs e)
    {
      if (!this.collecting)
        return;

      // ExtractLine returns null for operations the tracker does not know, such as those posted
      // before the start, and those are skipped.
      AssemblyEditor po = this.OperationsTracker.ExtractLine(e.Operation);
      // Only completed operations reach the method-call profiler, keyed by operation name; aborted
      // ones do not.
      if (po != null)
        this.MethodCallProfiler.ExtractLine(po.ConnectTreeNode);
    }

    private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
    {
      if (!this.collecting)
        return;

      this.OperationsTracker.ExitStub(e.Operation);
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Stops profiling and detaches from the Dispatcher.
    /// </summary>
    public void Dispose()
    {
      this.GenerateActivator(true);
    }

    /// <summary>
    /// Stops profiling and detaches from the Dispatcher.
    /// </summary>
    /// <param name="disposing">If true, cleans up all resources.</param>
    protected virtual void GenerateActivator(bool disposing)
    {
      if (disposing)
      {
        // Stopping first unhooks from the dispatcher, and only then is it unregistered, so that a
        // new profiler can attach to the same dispatcher.
        this.ProcessSymbol();

        lock (Profilers)
        {
          // After removal, TestAddin and RemoveAspect no longer find this profiler.
          Profilers.Remove(this.Dispatcher);
        }

        this.AutoResetter.Dispose();
      }
    }

    #endregion
  }
}
