/*
 * Gathers items added from any thread and hands them to a callback in batches, once additions
 * pause for a full delay. Add appends under itemsLock, and SetFlag signals dataAdded and starts a
 * background task under flagLock only when none is running. The task sleeps until one delay passes
 * without a new signal, then takes the whole list and calls the callback. Its continuation
 * restarts it if data arrived meanwhile, and otherwise marks it stopped. Dispose nulls the list,
 * after which Add does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
  public class Batcher<T> : IDisposable
  {
    private readonly TraceSource traceSource;
    private Action<T[]> batchAction;
    private bool taskRunning;
    private readonly string name;
    private readonly object itemsLock = new object();
    /// <summary>
    /// Null after Dispose, which makes Add return 0 and the task collect nothing.
    /// </summary>
    private List<T> items = new List<T>();
    private readonly int delayMilliseconds = 1000;
    public const int DefaultDelayMilliseconds = 1000;
    private readonly object flagLock = new object();
    /// <summary>
    /// Set on every SetFlag; the task uses it to detect additions during its sleep, and the
    /// continuation uses it to decide on a restart.
    /// </summary>
    private readonly AutoResetEvent dataAdded = new AutoResetEvent(false);
    private readonly string processName = Process.GetCurrentProcess().ProcessName;

    public Batcher( string name, TraceSource traceSource, Action<T[]> batchAction, int delayMilliseconds = DefaultDelayMilliseconds )
    {
      this.name = name;
      this.traceSource = traceSource ?? new TraceSource("Batcher", SourceLevels.Off);
      this.batchAction = batchAction;
      this.delayMilliseconds = delayMilliseconds;
    }

    /// <summary>
    /// Returns how many items wait for the next batch, this one included, or 0 once disposed; e.g.
    /// three Adds inside one quiet period return 1, 2 and 3.
    /// </summary>
    public int Add( T item )
    {
      int count;
      lock ( this.itemsLock )
      {
        if ( this.items == null )
          return 0;
        this.items.Add( item );
        count = this.items.Count;
      }
      this.SetFlag();
      return count;
    }

    public void SetFlag()
    {
      if ( this.traceSource.Switch.ShouldTrace( TraceEventType.Verbose ) )
        this.traceSource.TraceEvent( TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", (object) this.processName, (object) Stopwatch.GetTimestamp() );
      bool lockTaken = false;
      try
      {
        Monitor.Enter( this.flagLock, ref lockTaken );
        // The event is set before the running check so that an already running task, or its
        // continuation, still sees this addition.
        this.dataAdded.Set();
        if ( this.taskRunning )
          return;
        this.StartTask();
      }
      finally
      {
        if ( lockTaken )
          Monitor.Exit( this.flagLock );
      }
    }

    private void StartTask()
    {
      if ( this.traceSource.Switch.ShouldTrace( TraceEventType.Information ) )
        this.traceSource.TraceEvent( TraceEventType.Information, 0, "{0} {1}: starting batcher task", (object) this.processName, (object) Stopwatch.GetTimestamp() );
      this.taskRunning = true;
      Task.Factory.StartNew(new Action(this.TaskAction), TaskCreationOptions.LongRunning).ContinueWith(new Action<Task>(this.TaskContinuationAction));
    }

    private void TaskAction()
    {
      try
      {
        ThreadManager.AddAndSetDebugName(this.name + " Batcher");
        if (this.traceSource.Switch.ShouldTrace(TraceEventType.Start))
          this.traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", (object) this.processName, (object) Stopwatch.GetTimestamp());
        // Reset drops the signal that started this run, so the first sleep is not repeated just
        // for it.
        this.dataAdded.Reset();
        // AutoResetEvent.WaitOne(0) consumes a pending signal; e.g. with 1000 ms and Adds at 300
        // and 1500 ms after start, sleeps end at 1000, 2000 and 3000 ms, and the batch is taken at
        // 3000.
        do
        {
          Thread.Sleep(this.delayMilliseconds);
        }
        while (this.dataAdded.WaitOne(0));
        T[] batch = null;
        bool lockTaken = false;
        try
        {
          Monitor.Enter(this.itemsLock, ref lockTaken);
          if (this.items != null)
          {
            // Copying and clearing under itemsLock means Adds made during the callback wait for
            // the next batch.
            batch = this.items.ToArray();
            this.items.Clear();
          }
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(this.itemsLock);
        }
        if (batch != null && batch.Length > 0)
        {
          Action<T[]> action = this.batchAction;
          if (action != null)
            action(batch);
        }
        if (this.traceSource.Switch.ShouldTrace(TraceEventType.Stop))
          this.traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", (object) this.processName, (object) Stopwatch.GetTimestamp());
      }
      catch (Exception ex)
      {
        this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", (object) ex);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void TaskContinuationAction( Task task )
    {
      try
      {
        ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
        this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", (object) this.processName, (object) Stopwatch.GetTimestamp());
        bool lockTaken = false;
        try
        {
          Monitor.Enter(this.flagLock, ref lockTaken);
          // A signal here means SetFlag ran after the wait loop ended; its item may already have
          // been in the delivered batch, in which case the restarted task finds an empty list and
          // skips the callback.
          if (this.dataAdded.WaitOne(0))
          {
            if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
              this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", (object) this.processName, (object) Stopwatch.GetTimestamp());
            this.StartTask();
          }
          else
          {
            if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
              this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", (object) this.processName, (object) Stopwatch.GetTimestamp());
            this.taskRunning = false;
            if (this.items == null)
              this.dataAdded.Dispose();
          }
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(this.flagLock);
        }
      }
      catch (Exception ex)
      {
        this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", (object) ex);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    ~Batcher() => this.Dispose(false);

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// With disposing false, as from the finalizer, nothing is released.
    /// </summary>
    private void Dispose( bool disposing )
    {
      if (!disposing)
        return;
      lock ( this.itemsLock )
      {
        if (this.items != null)
        {
          this.items.Clear();
          this.items = null;
        }
      }
      this.batchAction = null;
      lock ( this.flagLock )
      {
        // A running task disposes the event from its continuation once it finds the list null.
        if (!this.taskRunning)
          this.dataAdded.Dispose();
      }
    }
  }
}
