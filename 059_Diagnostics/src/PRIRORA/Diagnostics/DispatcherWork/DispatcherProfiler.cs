/*
 * Profiles work on one WPF Dispatcher by subscribing to its hooks. Each operation event goes to an
 * OperationsTracker, and completed operations are counted by name in a
 * MethodCallFrequencyProfiler. A static dictionary allows at most one profiler per Dispatcher and
 * lets static members find the profiler for the calling thread's dispatcher. The volatile
 * isMonitoring flag gates every hook handler: Start attaches the hooks before setting it, Stop
 * clears it before detaching, and Reset clears it while data is wiped. Dispose stops the profiler,
 * unregisters it and disposes its AutoResetter.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics.DispatcherWork
{
public class DispatcherProfiler : IDisposable, IResettable
{
    public const uint DefaultSamplingPeriodInMilliseconds = 250;
    private volatile bool isMonitoring = false;
    private readonly Dispatcher profiledDispatcher;
    private readonly MethodCallFrequencyProfiler methodCallProfiler;
    private readonly AutoResetter autoResetter;
    /// <summary>
    /// Profiles the dispatcher of the thread that constructs it.
    /// </summary>
    public DispatcherProfiler()
      : this(Dispatcher.CurrentDispatcher, DefaultSamplingPeriodInMilliseconds) { }
    private readonly OperationsTracker operationsTracker = new OperationsTracker();
    public DispatcherProfiler(Dispatcher dispatcher,
                              uint samplingPeriodInMilliseconds = DefaultSamplingPeriodInMilliseconds)
    {
      PriroraAssert.Assert(dispatcher != null);
      // Registration comes first, so a duplicate throws ArgumentException before any other state
      // is created and leaves the existing registration in place.
      lock (profilersByDispatcher)
      {
        if (profilersByDispatcher.ContainsKey(dispatcher))
        {
          throw new ArgumentException(
            "A profiler has already been attached to the provided Dispatcher", "dispatcher");
        }
        profilersByDispatcher[dispatcher] = this;
      }
      profiledDispatcher = dispatcher;
      methodCallProfiler = new MethodCallFrequencyProfiler(samplingPeriodInMilliseconds);
      LastResetTime = DateTime.Now;
      // Created last because it receives this fully initialised profiler.
      autoResetter = new AutoResetter(this);
    }
    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("DispatcherProfiler");
    private static readonly Dictionary<Dispatcher, DispatcherProfiler> profilersByDispatcher =
      new Dictionary<Dispatcher, DispatcherProfiler>();
    /// <summary>
    /// Sorted by numeric value, from Invalid (-1) up to Send, computed once for all profilers.
    /// </summary>
    private static readonly DispatcherPriority[] orderedPriorities = Enum.GetValues(typeof(DispatcherPriority))
                                                                      .Cast<DispatcherPriority>()
                                                                      .OrderBy(priority => priority)
                                                                      .ToArray();
    public static IEnumerable<DispatcherPriority> OrderedPriorities => orderedPriorities;
    public static DispatcherProfiler Current
    {
      get
      {
        lock (profilersByDispatcher)
        {
          // Returns null for a thread whose dispatcher has no profiler attached.
          return profilersByDispatcher.TryGetValue(Dispatcher.CurrentDispatcher, out DispatcherProfiler current) ? current : null;
        }
      }
    }
    public static bool MonitorCurrentDispatcherWork()
    {
      if (!Dispatcher.CurrentDispatcher.CheckAccess())
      {
        return false;
      }
      DispatcherProfiler profiler;
      lock (profilersByDispatcher)
      {
        // The profiler is fetched under the lock but used outside it, so adding a monitor does not
        // hold the registry lock.
        if (!profilersByDispatcher.TryGetValue(Dispatcher.CurrentDispatcher, out profiler))
        {
          return false;
        }
      }
      // Returns false if no call-out is found or if an equal monitor is already registered.
      return profiler.MonitorCurrentCallOutOnDispatcher();
    }
    public Dispatcher Dispatcher => profiledDispatcher;
    internal MethodCallFrequencyProfiler MethodCallProfiler => methodCallProfiler;
    internal OperationsTracker OperationsTracker => operationsTracker;
    internal AutoResetter AutoResetter => autoResetter;
    public uint SamplingPeriodMilliseconds
    {
      get => MethodCallProfiler.SamplingInterval;
      set => MethodCallProfiler.SamplingInterval = value;
    }
    public bool IsRunning { get; private set; } = false;
    /// <summary>
    /// Only Start sets LastStartTime, so this stays false until the first Start, even across
    /// resets.
    /// </summary>
    public bool HasEverRun => LastStartTime.HasValue;
    public bool HasRunSinceReset { get; private set; } = false;
    public DateTime? LastStartTime { get; private set; }
    public DateTime? LastStopTime { get; private set; }
    public DateTime LastResetTime { get; private set; }
    public TimeSpan? RunDuration
    {
      get
      {
        if (LastStartTime == null)
        {
          return null;
        }
        else
        {
          // While running, the duration is measured to now. After Stop it is fixed: a start at
          // 10:00:00 and a stop at 10:00:30 give 30 seconds.
          return (LastStopTime == null) ? DateTime.Now - LastStartTime.Value :
                                          LastStopTime.Value - LastStartTime.Value;
        }
      }
    }
    public TimeSpan? ResetDuration => DateTime.Now - LastResetTime;
    public bool Start()
    {
      if (IsRunning)
      {
        return false;
      }
      LastStartTime = DateTime.Now;
      // Clearing the stop time makes RunDuration measure live again.
      LastStopTime = null;
      IsRunning = true;
      HasRunSinceReset = true;
      // The hooks are attached before the flag is set, so any event raised in between is ignored.
      AttachHooks();
      isMonitoring = true;
      MethodCallProfiler.Start();
      return true;
    }
    public bool Stop()
    {
      if (!IsRunning)
      {
        return false;
      }
      // The flag is cleared first, so events that race with the detach are dropped instead of
      // recorded.
      isMonitoring = false;
      DetachHooks();
      MethodCallProfiler.Stop();
      LastStopTime = DateTime.Now;
      IsRunning = false;
      return true;
    }
    public void Reset()
    {
      // Pausing the flag keeps hook events from writing into data while it is being cleared.
      if (IsRunning)
      {
        isMonitoring = false;
      }
      OperationsTracker.Reset();
      MethodCallProfiler.Clear();
      LastResetTime = DateTime.Now;
      if (IsRunning)
      {
        isMonitoring = true;
      }
      else
      {
        // HasRunSinceReset is cleared only when stopped; a reset during a run keeps it true.
        HasRunSinceReset = false;
      }
    }
    public bool MonitorCurrentCallOutOnDispatcher()
    {
      StackFrame callOut = DispatcherCallOut.GetCurrent();
      if (callOut == null)
      {
        return false;
      }
      string callOutDescription = callOut.GetFullMethodName();
      return OperationsTracker.Monitors.Add(callOutDescription);
    }
    private void AttachHooks()
    {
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
      if (isMonitoring && traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
      }
    }
    private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
    {
      if (!isMonitoring)
      {
        return;
      }
      OperationsTracker.OnPosted(e.Operation);
    }
    private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
    {
      if (!isMonitoring)
      {
        return;
      }
      OperationsTracker.OnAborted(e.Operation);
    }
    private void OnOperationStarted(object sender, DispatcherHookEventArgs e)
    {
      if (!isMonitoring)
      {
        return;
      }
      OperationsTracker.OnStarted(e.Operation);
    }
    private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
    {
      if (!isMonitoring)
      {
        return;
      }
      // Only operations the tracker saw posted since the last reset are counted by name.
      DispatcherOperationInfo operation = OperationsTracker.OnCompleted(e.Operation);
      if (operation != null)
      {
        MethodCallProfiler.MakeCall(operation.Name);
      }
    }
    private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
    {
      if (!isMonitoring)
      {
        return;
      }
      OperationsTracker.OnPriorityChanged(e.Operation);
    }
    public void Dispose()
    {
      Dispose(true);
    }
    protected virtual void Dispose(bool canDisposeOfManagedResources)
    {
      if (canDisposeOfManagedResources)
      {
        // Stop returns false when not running, so disposing a stopped profiler is harmless.
        // Removing the dictionary entry lets a new profiler attach to the same Dispatcher.
        Stop();
        lock (profilersByDispatcher)
        {
          profilersByDispatcher.Remove(Dispatcher);
        }
        AutoResetter.Dispose();
      }
    }
}
}
