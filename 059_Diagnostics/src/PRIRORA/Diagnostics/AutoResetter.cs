using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Periodically resets an IResettable element at a configurable interval while enabled.
  /// </summary>
  internal sealed class AutoResetter: IDisposable
  {
    /// <summary>
    /// Shared by all instances, so every AutoResetter traces under the same source name.
    /// </summary>
    static readonly SeverityTraceSource Tracer = new SeverityTraceSource("AutoResetter");

    IResettable resettable;

    readonly Timer timer;

    /// <summary>
    /// Default interval between target resets.
    /// </summary>
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(30);

    TimeSpan interval = DefaultInterval;

    bool enabled;

    public TimeSpan Interval
    {
      get { return interval; }
      set
      {
        if (interval == value)
          return;

        // Changing System.Timers.Timer.Interval on a running timer restarts the countdown, so the
        // next reset is a full new interval away; lastResetTime is moved to now while running.
        timer.Interval = value.TotalMilliseconds;
        interval = value;
        if (timer.Enabled)
          lastResetTime = DateTime.Now;
      }
    }

    /// <summary>
    /// Whether to automatically reset the element after the specified interval.
    /// </summary>
    public bool Enabled
    {
      get { return enabled; }
      set
      {
        if (enabled == value)
          return;

        enabled = value;

        // Subscribing only when the timer is stopped keeps Timer_Elapsed attached exactly once, so
        // each tick resets the target once.
        if (enabled)
        {
          if (!timer.Enabled)
          {
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            // Starts the countdown that TimeUntilReset reports from, even though no reset has
            // happened yet.
            lastResetTime = DateTime.Now;
          }
        }
        else if (timer.Enabled)
        {
          timer.Elapsed -= Timer_Elapsed;
          timer.Stop();
          lastResetTime = null;
        }
      }
    }

    /// <summary>
    /// Time remaining until the next reset.
    /// Value is null when resetting is not enabled, or when no reset time has been recorded yet.
    /// </summary>
    public TimeSpan? TimeUntilReset
    {
      get
      {
        if (!Enabled)
          return null;

        // Copied into a local because the timer thread may overwrite lastResetTime between the
        // null check and the subtraction.
        var localLastResetTime = lastResetTime;
        if (!localLastResetTime.HasValue)
          return null;

        // Can go negative when a tick is late; with a 30 s interval and 31 s since the last reset
        // this returns -1 s.
        return interval - (DateTime.Now - localLastResetTime.Value);
      }
    }

    /// <summary>
    /// Creates a new AutoResetter with the default interval of 30 seconds; it starts disabled.
    ///
    /// Timer_Elapsed will run on a background thread.
    /// </summary>
    public AutoResetter(IResettable resettable)
    {
      this.resettable = resettable;
      timer = new Timer(interval.TotalMilliseconds) { AutoReset = true };
    }

    DateTime? lastResetTime;

    void Reset()
    {
      // Read once into a local so a concurrent Dispose that nulls the field cannot cause a null
      // dereference between the check and the call.
      var localResettable = resettable;

      if (localResettable != null)
        localResettable.Reset();

      lastResetTime = DateTime.Now;
    }

    void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("Timer_Elapsed");

        Reset();
      }
      catch (Exception exception)
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", exception);

        // Rethrowing from a timer thread propagates out of the Elapsed handler; otherwise the
        // failure is only traced and the timer keeps running.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    ~AutoResetter()
    {
      Dispose(false);
    }

    /// <summary>
    /// public Dispose method that does dispose logic and GC.SuppressFinalize.  
    /// Disposing is idempotent and thread-safe.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Goes through the Enabled setter so the handler is detached as well as the timer stopped.
        Enabled = false; // Ensure timer disabled
        timer.Dispose();

        resettable = null;
      }
    }
  }
}
