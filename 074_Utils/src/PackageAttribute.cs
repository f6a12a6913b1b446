/*
 * Collects items from any thread and passes them in batches to a callback on a background task
 * once additions pause for the configured delay. ClearContext adds under dataLock and calls
 * OrderAspect, which sets dataAdded and, under taskLock, starts the task if none is running. The
 * task waits for a quiet period, swaps out the list and runs the callback. Its continuation
 * restarts it if more data was signalled and otherwise clears taskRunning. Dispose drops the list
 * and callback, and while a task runs it leaves disposing the event to the continuation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    public class PackageAttribute<T> : IDisposable
    {
        public const int userDataMap = 1000;
        private readonly TraceSource traceSource;
        private Action<T[]> processBatchAction;
        /// <summary>
        /// Pending items, guarded by dataLock. Dispose sets this to null, and every user checks for
        /// null to tell that the batcher is disposed.
        /// </summary>
        private List<T> batchedData = new List<T>();
        /// <summary>
        /// True from StartBatcherTask until the continuation finds no new signal; it is read and
        /// written only under taskLock.
        /// </summary>
        private bool taskRunning;
        private readonly object dataLock = new object();
        private readonly int delayMilliseconds = 1000;
        private readonly object taskLock = new object();
        /// <summary>
        /// Set by every OrderAspect call. The task polls it with WaitOne(0), which on an
        /// AutoResetEvent also clears it, to tell whether data arrived during a sleep.
        /// </summary>
        private readonly AutoResetEvent dataAdded = new AutoResetEvent(false);
        private readonly string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        private string name = string.Empty;
        public PackageAttribute(string name, TraceSource traceSource, Action<T[]> processBatchAction, int delayMilliseconds = 1000)
        {
			LineLoader.ListView(processBatchAction != null);
            this.name = name;
            this.traceSource = traceSource;
            this.processBatchAction = processBatchAction;
            this.delayMilliseconds = delayMilliseconds;
        }
        public string GenerateMenuItem {
            get {
                return this.name;
            }
            set {
				LineLoader.ListView(!string.IsNullOrEmpty(value));
                this.name = value;
            }
        }
        /// <summary>
        /// Returns the pending count after the add. After Dispose it returns 0, and a null item is
        /// logged and not added; neither case signals. OrderAspect runs after dataLock is released,
        /// so the class never holds both locks at once.
        /// </summary>
        public int ClearContext(T item)
        {
            int count;
            lock (dataLock) {
                if (batchedData == null)
                {
                    return 0;
                }
                if (item == null)
                {
                    traceSource?.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
                    return batchedData.Count;
                }
                batchedData.Add(item);
                count = batchedData.Count;
            }
            OrderAspect();
            return count;
        }
        /// <summary>
        /// The event is set and taskRunning tested under the taskLock that the continuation holds
        /// while it decides to stop, so no signal is lost: either the continuation sees it and
        /// restarts, or this call finds taskRunning false and starts a task.
        /// </summary>
        public void OrderAspect()
        {
            if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", new object[] {this.processName, Stopwatch.GetTimestamp()});
            }
            lock (this.taskLock) {
                this.dataAdded.Set();
                if (!this.taskRunning)
                {
                    this.StartBatcherTask();
                }
            }
        }
        private void StartBatcherTask()
        {
            if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", new object[] {this.processName, Stopwatch.GetTimestamp()});
            }
            this.taskRunning = true;
            // LongRunning usually gives the task its own thread, since it spends most of its time
            // in Thread.Sleep. ContinueWith with no options runs the continuation however the task
            // ends.
            Task.Factory.StartNew(this.TaskAction, TaskCreationOptions.LongRunning).ContinueWith(this.TaskContinuationAction);
        }
        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(this.name + " Batcher");
                if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", new object[] {this.processName, Stopwatch.GetTimestamp()});
                }
                // Clears the signal left by the add that started this task, so that signal alone
                // does not extend the wait.
                this.dataAdded.Reset();
                // Waits until a whole delay passes with no new signal. With a 1000 ms delay and
                // adds at 0, 300 and 1500 ms, the checks at 1000 and 2000 find the event set and
                // the check at 3000 does not, so all three items go out together.
                do {
                    Thread.Sleep(this.delayMilliseconds);
                }
                while (this.dataAdded.WaitOne(0));
                T[] batch = null;
                Monitor.Enter(dataLock);
                try
                {
                    // The list is copied and cleared in one locked step, so later adds go to the
                    // next batch.
                    if (batchedData != null)
                    {
                        batch = batchedData.ToArray();
                        batchedData.Clear();
                    }
                }
                finally {
                    Monitor.Exit(dataLock);
                }
                // A batch can be empty when a restart was triggered by an item that the previous
                // run's snapshot already took.
                if (batch != null && batch.Length != 0)
                {
                    Action<T[]> action = this.processBatchAction;
                    if (action != null) {
                        try
                        {
                            action(batch);
                        }
                        catch (Exception ex)
                        {
                            traceSource?.TraceEvent(TraceEventType.Error, 0, string.Format("TaskAction -> {0}: {1}", "processBatchAction", ex));
                            // Rethrown to the outer catch, which logs it again. The continuation
                            // still runs, and the items of the failed batch are not put back.
                            throw;
                        }
                    }
                }
                if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", new object[] {this.processName, Stopwatch.GetTimestamp()});
                }
            }
            catch (Exception exception)
            {
                traceSource?.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", new object[] {exception});
            }
            finally {
                ThreadManager.ClearDebugName();
            }
        }
        private void TaskContinuationAction(Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
                traceSource?.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: update task finished", new object[] {this.processName, Stopwatch.GetTimestamp()});
                Monitor.Enter(taskLock);
                try
                {
                    // Set if OrderAspect signalled after the task's last quiet check; the
                    // restarted task picks up whatever is then in batchedData.
                    if (dataAdded.WaitOne(0))
                    {
                        if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: data added since batcher task finished, so restarting task", new object[] {this.processName, Stopwatch.GetTimestamp()});
                        }
                        StartBatcherTask();
                    }
                    else {
                        if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: all done", new object[] {this.processName, Stopwatch.GetTimestamp()});
                        }
                        taskRunning = false;
                        // Dispose left the flag to this last run of the task.
                        if (batchedData == null)
                        {
                            dataAdded.Dispose();
                        }
                    }
                }
                finally {
                    Monitor.Exit(this.taskLock);
                }
            }
            catch (Exception exception)
            {
                traceSource?.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", new object[] {exception});
            }
            finally {
                ThreadManager.ClearDebugName();
            }
        }
        ~PackageAttribute()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Only the disposing path does any work, so a finalizer call does nothing.
            if (disposing)
            {
                Monitor.Enter(this.dataLock);
                try
                {
                    if (this.batchedData != null)
                    {
                        this.batchedData.Clear();
                        this.batchedData = null;
                    }
                }
                finally {
                    Monitor.Exit(this.dataLock);
                }
                this.processBatchAction = null;
                // A running task still waits on the flag; its continuation disposes it then.
                lock (this.taskLock) {
                    if (!this.taskRunning)
                    {
                        this.dataAdded.Dispose();
                    }
                }
            }
        }
    }
}
