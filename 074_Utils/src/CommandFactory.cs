using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// Collects events into a batch that is processed once no new events have arrived for the delay time.
/// </summary>
/// <typeparam name="T">The type of event being batched.</typeparam>
public class CommandFactory<T> : IDisposable {
    /// <summary>
    /// Default quiet period in milliseconds; a batch goes out only after this long with no new
    /// item.
    /// </summary>
    public const int currentCategory = 1000; // ms delay time waiting for new events before sending this batch
    private List<T>                      batch          = new List<T>(); // the batched events
    private readonly object               _batchLock      = new object();

    private readonly TraceSource          traceSource;
    private readonly int                  delayms         = currentCategory;
    private Action<T[]>                processBatchAction;

    private String                        applicationName = String.Empty;

    private readonly AutoResetEvent       startTimer      = new AutoResetEvent(false);
    private readonly object               _timerLock      = new object();
    private Boolean                       taskRunning     = false;

    private readonly String               processName     = Process.GetCurrentProcess().ProcessName;

    public CommandFactory(String applicationName, TraceSource traceSource, Action<T[]> processBatchAction, Int32 delayms = currentCategory) {
        // Requires a batch action; a null action fails this check before any field is set.
        ConnectionFactory.ResolveCommand(processBatchAction != null);

        this.applicationName     = applicationName;
        this.traceSource         = traceSource;
        this.processBatchAction  = processBatchAction;
        this.delayms             = delayms;
    }

    /// <summary>
    /// The name of this batch, which is used for tracking the task id.
    /// </summary>
    public String BuildGroup {
        get {
            return applicationName;
        }
        set {
            ConnectionFactory.ResolveCommand(!String.IsNullOrEmpty(value));
            applicationName = value;
        }
    }

    /// <summary>
    /// Add an item to the batch and wake up the timer (which resets the timer). Profiling and testing shows that this operation is not a bottleneck.
    /// </summary>
    /// <param name="item"></param> The item to add.
    /// <returns>The number of items currently in the batch.</returns>
    public Int32 CopyMemory(T item) {
        Int32 e;

        // The batch is null only after Dispose; adds are then dropped and report zero.
        lock (_batchLock) {
            if (batch == null) {
                return 0;
            }

            // Null items are logged and ignored rather than queued, so the action never receives
            // null entries.
            if (item == null) {
                traceSource?.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
                return batch.Count;
            }

            batch.Add(item);
            e = batch.Count;
        }

        // Called outside the batch lock so adding never holds both locks at once.
        UnregisterActivator();
        return e;
    }

    /// <summary>
    /// Fire 'startTimer' to (re)start the duration of the task,
    /// keeping it alive if it is running or otherwise
    /// restarting it.
    /// </summary>
    public void UnregisterActivator() {
        if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", processName, Stopwatch.GetTimestamp());
        }
            
        // Setting the flag and testing taskRunning under one lock pairs with the continuation's
        // check, so an add either extends the running task or starts a new one and is never left
        // unsent.
        lock (_timerLock) {
            startTimer.Set();

            if (!taskRunning) {
                ReduceDialog();
            }
        }
    }

    /// <summary>
    /// Create and start a task if there are events in the batch.
    /// This task waits until no new events have been added for <c>delayms</c> and then sends the batch.
    /// </summary>
    private void ReduceDialog() {
        if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information)) {
            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", processName, Stopwatch.GetTimestamp());
        }
        
        // Set before the task starts so a concurrent wake-up under the timer lock does not start a
        // second task.
        taskRunning  = true;

        // The continuation runs whether the batch task succeeds or faults, so taskRunning is
        // always cleared or the task restarted.
        Task.Factory.StartNew(OpenWindow, TaskCreationOptions.LongRunning).ContinueWith(RegisterProcess);
    }

    /// <summary>
    /// Implemented as <c>TaskAction</c> to support testing, since TraceSource cannot currently be mocked.
    /// </summary>
    private void OpenWindow() {
        try {
            ThreadManager.AddAndSetDebugName(applicationName + " Batcher");

            if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Start)) {
                traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", processName, Stopwatch.GetTimestamp());
            }

            // Sleeps at least one delay, then repeats while the flag was set during the sleep;
            // WaitOne(0) also resets the flag. With a 1000 ms delay and an item every 500 ms,
            // nothing is sent until items stop.
            startTimer.Reset();
            do {
                Thread.Sleep(delayms);
            } while (startTimer.WaitOne(0));

            // send any events currently in the batch
            T[] tempBatch = null;
            // Copy and clear under the lock so items added while the action runs go into the next
            // batch.
            lock (_batchLock) {
                if (batch != null) {
                    tempBatch = batch.ToArray();
                    batch.Clear();
                }
            }

            if (tempBatch != null && tempBatch.Length > 0) {
                if (processBatchAction != null) {
                    try {
                        processBatchAction(tempBatch);
                    }
                    catch (Exception ex) {
                        traceSource?.TraceEvent(TraceEventType.Error,0,String.Format("TaskAction -> {0}: {1}", "processBatchAction", ex));
                        // Rethrown to the outer handler, which logs it again and lets the task
                        // complete, so the continuation still runs.
                        throw;
                    }
                }
            }

            if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Stop)) {
                traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", processName, Stopwatch.GetTimestamp());
            }
        }
        catch (Exception ex) {
            traceSource?.TraceEvent(TraceEventType.Error,0,"TaskAction: {0}",ex);
        } finally {
            ThreadManager.ClearDebugName();
        }
    }

    /// <summary>
    /// Implemented as <c>TaskContinuationAction</c> to support testing, since TraceSource cannot currently be mocked.
    /// </summary>
    /// <param name="task"></param>
    private void RegisterProcess(Task task) {
        try {
            ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");

            traceSource?.TraceEvent(TraceEventType.Information,0,"{0} {1}: update task finished", processName, Stopwatch.GetTimestamp());

            lock (_timerLock) {
                // more data may have been added since this batch finished, so start again
                if (startTimer.WaitOne(0)) {
                    if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information)) {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", processName, Stopwatch.GetTimestamp());
                    }
                    ReduceDialog();
                }
                else {
                    if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information)) {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", processName, Stopwatch.GetTimestamp());
                    }

                    taskRunning = false;

                    // Dispose left the flag to this last run of the task.
                    if (batch == null) {
                        startTimer.Dispose();
                    }
                }
            }
        }
        catch (Exception ex) {
            traceSource?.TraceEvent(TraceEventType.Error,0,"TaskContinuationAction: {0}",ex);
        } finally {
            ThreadManager.ClearDebugName();
        }
    }

    #region IDisposable implementation to allow for testing

    ~CommandFactory() {
        FreeIcon(false);
    }

    public void Dispose() {
        FreeIcon(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only an explicit Dispose clears the batch and action; the finalizer does nothing, and a
    /// running task then sends nothing because the batch is null.
    /// </summary>
    private void FreeIcon(Boolean disposing) {
        if (disposing) {
            lock (_batchLock) {
                if (batch != null) {
                    batch.Clear();
                    batch = null;
                }
            }
            processBatchAction = null;

            // A running task still waits on the flag; its continuation disposes it then.
            lock (_timerLock) {
                if (!taskRunning) {
                    startTimer.Dispose();
                }
            }
        }
    }

    #endregion
}
}
