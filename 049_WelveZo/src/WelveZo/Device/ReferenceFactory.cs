/*
 * Queues changed device component states and sends them through the delegate on one background
 * worker thread that all instances share. When the manager raises lockList, the instance stops its
 * auto-validate timer and adds itself to the static queue. The worker then calls ProcessPending,
 * which sends a batch and sets the next allowed send time from the work cost of that batch. If the
 * manager has nothing more, a one-shot timer starts instead, and the delegate is asked to
 * validate. Registered buffering owners hold back both sending and auto-validation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Device;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
  internal sealed class ReferenceFactory : IDisposable, IBuffersTxComponentStates
  {
    private static readonly TraceSource TraceLog;

    private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

    /// <summary>
    /// The worker thread takes instances from this queue, and Enqueue adds each instance to it at
    /// most once while it is waiting.
    /// </summary>
    private static readonly BlockingCollection<ReferenceFactory>
      PendingQueue;

    private readonly ReferenceManager manager;

    private readonly ITxManagerDelegate txDelegate;

    private long nextTransmitTimestamp;

    private bool disposed;

    /// <summary>
    /// Static, so one value applies to every instance. It is read only when a timer is created, so
    /// a change takes effect from the next timer.
    /// </summary>
    private static uint autoValidateDelayMs = 2000;

    static ReferenceFactory()
    {
      TraceLog = new SeverityTraceSource("WelveZo.Device.TxManager");
      PendingQueue = new BlockingCollection<ReferenceFactory>();
      // The worker is a background thread, so it does not keep the process alive at exit.
      Thread worker = new Thread(ProcessQueue)
        { Name = ThreadName, IsBackground = true };
      ThreadManager.Add(worker);
      worker.Start();
    }

    private readonly HashSet<object> bufferingOwners = new HashSet<object>();

    private readonly object bufferingLock = new object();

    private bool autoValidateEnabled = true;

    private readonly object timerLock = new object();

    public ReferenceFactory(ReferenceManager manager, ITxManagerDelegate txDelegate)
    {
      PriroraAssert.Assert(manager != null);
      PriroraAssert.Assert(txDelegate != null);
      this.txDelegate = txDelegate;
      this.manager = manager;
      // New states from the manager restart the send cycle through OnStatesChanged. Dispose
      // removes this handler again.
      this.manager.lockList += OnStatesChanged;
    }

    private static void Enqueue(ReferenceFactory factory)
    {
      PriroraAssert.Assert(factory != null);

      if (!PendingQueue.Contains(factory))
      {
        PendingQueue.Add(factory);
      }
    }

    private static void ProcessQueue()
    {
      ThreadManager.Add();

      try
      {
        // GetConsumingEnumerable blocks while the queue is empty. An exception from
        // ProcessPending is logged and the worker moves on to the next factory.
        while (true)
        {
          foreach (var factory in PendingQueue.GetConsumingEnumerable())
          {
            PriroraAssert.Assert(factory != null);
            try
            {
              factory.ProcessPending();
            }
            catch (Exception ex)
            {
              TraceLog.TraceEvent(TraceEventType.Error, 0,
                "TxManager.ProcessQueue failed to process a factory: {0}", ex);
            }
          }
        }
      }
      catch (Exception ex)
      {
       TraceLog.TraceEvent(TraceEventType.Critical, 0,
          "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
      }
    }


    private void OnStatesChanged(object sender, EventArgs e)
    {
      // Stopping the timer here keeps auto-validation from firing while fresh states are waiting
      // to be sent.
      StopAutoValidateTimer();
      Enqueue(this);
    }

    /// <summary>
    /// Because nextTransmitTimestamp starts at zero, the first check passes. After each send it
    /// stays false until the cost interval has passed.
    /// </summary>
    public bool SelectToolbox => Stopwatch.GetTimestamp() >= nextTransmitTimestamp;

    private long MillisecondsToTimestampTicks(uint milliseconds)
    {
      if (milliseconds == 0)
      {
        return 0L;
      }
      else
      {
        // Converts to Stopwatch ticks and rounds down. For example, 15 ms at a Frequency of
        // 10,000,000 gives 0.015 × 10,000,000 = 150,000 ticks.
        return (long) Math.Floor(milliseconds / 1000.0 * Stopwatch.Frequency);
      }
    }

    private void SetTransmitInterval(uint milliseconds)
    {
      TraceLog.TraceEvent(TraceEventType.Verbose, 0,
        "Updating interval time with {0} ms.", milliseconds);
      long ticks = MillisecondsToTimestampTicks(milliseconds);
      // A zero cost makes the next send allowed at once.
      nextTransmitTimestamp = Stopwatch.GetTimestamp() + ticks;
    }

    private void ProcessPending()
    {
      // An instance that is still queued after Dispose is dropped here without being queued again.
      if (disposed)
      {
        return;
      }

      if (!txDelegate.ReadyToTransmit() ||
          ((IBuffersTxComponentStates) this).IsBuffering ||
          !SelectToolbox)
      {
        // The instance cannot send yet, so it goes back on the queue for a later retry, with no
        // timer running.
        StopAutoValidateTimer();
        Enqueue(this);
        return;
      }

      Arguments arguments = manager.PrintDialog(64);

      if (!arguments.ParameterStates.Any())
      {
        // An empty batch ends the cycle without re-queuing or starting the timer, so nothing
        // happens until the next lockList event.
        return;
      }

      TraceLog.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.",
        arguments.ParameterStates.Length);

      if (!txDelegate.TransmitArguments(arguments))
      {
        // If the send fails, the interval is left as it was, and the code below still decides
        // whether to re-queue.
        TraceLog.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
      }
      else
      {
        uint totalCostMs = 0;
        foreach (ParameterStateCollection collection in arguments.ParameterStates)
        {
          ParameterId parameterId = collection.ParameterId;
          // The per-state cost of a parameter is multiplied by the number of its states. For
          // example, a 5 ms parameter with 3 states adds 15 ms to the total.
          uint costMs = ParameterIdHelpers.CalculateWorkCostInMs(parameterId) * (uint) collection.States.Count();
          TraceLog.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).",
            collection.States.Count(), parameterId, costMs);
          totalCostMs += costMs;
        }

        SetTransmitInterval(totalCostMs);
      }

      // When the manager reports that more is pending, the instance queues itself again.
      // Otherwise, the timer starts counting the idle time before validation.
      if (manager.CloneAssembly())
      {
        Enqueue(this);
      }
      else
      {
        StartAutoValidateTimer();
      }
    }

    private void StopAutoValidateTimer()
    {
      lock (timerLock)
      {
        Timer timer = autoValidateTimer;
        if (timer == null)
        {
          return;
        }

        timer.Dispose();
      }
    }

    private void StartAutoValidateTimer()
    {
      if (!autoValidateEnabled)
      {
        return;
      }

      lock (timerLock)
      {
        StopAutoValidateTimer();

        // The timer fires once after autoValidateDelayMs and does not repeat. Monitor locks are
        // reentrant, so the nested lock inside StopAutoValidateTimer does not block here.
        autoValidateTimer = new Timer(OnAutoValidateTimer, null, (long) autoValidateDelayMs, Timeout.Infinite);
      }
    }

    private void OnAutoValidateTimer(object state)
    {
      TraceLog.TraceEvent(TraceEventType.Information, 0,
        "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidateDelayMs);

      // The timer callback runs on a thread-pool thread. Buffering that started while it waited
      // suppresses the validate request.
      if (!((IBuffersTxComponentStates) this).IsBuffering)
      {
        txDelegate.TryValidate();
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      try
      {
        manager.lockList -= OnStatesChanged;
        StopAutoValidateTimer();
      }
      finally
      {
        // Setting the flag in finally marks the instance as disposed even if unsubscribing or
        // stopping the timer throws.
        disposed = true;
      }
    }

    private Timer autoValidateTimer;

    /// <summary>
    /// Sets the shared delay for every instance, and it applies only to timers started afterwards.
    /// </summary>
    internal static void CleanPath(uint delayMs)
    {
      autoValidateDelayMs = delayMs;
    }

    internal static uint DetachMethod()
    {
      return autoValidateDelayMs;
    }

    bool IBuffersTxComponentStates.IsBuffering
    {
      get
      {
        lock (bufferingLock)
        {
          // The instance counts as buffering while at least one owner is registered, and this
          // blocks both sending and auto-validation.
          return bufferingOwners.Count > 0;
        }
      }
    }

    bool IBuffersTxComponentStates.StartBuffering(object owner)
    {
      lock (bufferingLock)
      {
        StopAutoValidateTimer();
        // Returns false if this owner is already registered, because the set holds each owner
        // once.
        return bufferingOwners.Add(owner);
      }
    }

    bool IBuffersTxComponentStates.StopBuffering(object owner)
    {
      lock (bufferingLock)
      {
        // An owner that was never registered makes this return false and changes nothing.
        if (!bufferingOwners.Remove(owner))
        {
          return false;
        }
      }

      return true;
    }

    void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled)
    {
      // Affects only later StartAutoValidateTimer calls, and a timer that is already running keeps
      // going.
      autoValidateEnabled = enabled;
    }
  }
}
