namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;
    using System.Diagnostics;

    #endregion

    /// <summary>
    ///   Collects queued items and hands them in batches to a logging function on a background task.
    /// </summary>
    /// <typeparam name="T">Type of the items being logged.</typeparam>
    public class LogBatcher<T> : IDisposable
    {
        /// <summary>
        ///   Default sleep time in milliseconds between writes.
        /// </summary>
        public const int DefaultSleepTime = 1000;

        /// <summary>
        /// Tracesource we use for batcher
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// Queue of items waiting to be logged.
        /// </summary>
        private System.Collections.Generic.List<T> queue = new System.Collections.Generic.List<T>();

        /// <summary>
        /// Sleep time in milliseconds between writes.
        /// </summary>
        private readonly int sleepTime = 1000;

        /// <summary>
        /// Function that is called with each batch of queued items.
        /// </summary>
        private Action<T[]> logAction;

        /// <summary>
        /// Batcher running?
        /// </summary>
        private bool running;

        /// <summary>
        /// Object use to synchronize access to the item queue.
        /// </summary>
        private readonly object queueLock = new object();

        /// <summary>
        /// The object used to lock the wake event.
        /// </summary>
        private readonly object wakeLock = new object();

        /// <summary>
        /// Name of TraceSource we are batching for.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Event that is used to fire the task.
        /// </summary>
        private readonly System.Threading.AutoResetEvent wakeEvent = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Caches the process name
        /// </summary>
        private readonly string processName = Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// Initializes a new instance of the LogBatcher class.
        /// </summary>
        /// <param name="name">
        /// Name of the trace source we are batching for.
        /// </param>
        /// <param name="traceSource">
        /// Tracesource to use.
        /// </param>
        /// <param name="logAction">
        /// Logging function to use.
        /// </param>
        /// <param name="sleepTime">
        /// Sleep time between writes.
        /// </param>
        public LogBatcher(string name, TraceSource traceSource, Action<T[]> logAction, int sleepTime = DefaultSleepTime)
        {
            // name is only used to label the background task's trace scope; it is not checked for
            // null or empty here.
            this.name = name;
            this.traceSource = traceSource ?? new TraceSource("LogBatcher", SourceLevels.Off);
            this.logAction = logAction;
            // No range check is made; Thread.Sleep throws for negative values other than -1, and
            // that exception is caught and traced inside TaskAction rather than reaching the
            // caller.
            this.sleepTime = sleepTime;
        }

        /// <summary>
        /// Queue the item to be logged, and start the task up.
        /// </summary>
        /// <param name="item">item to be queued for logging</param>
        /// <returns>Count of items queued to be logged, or 0 when the object has been disposed of.</returns>
        public int Enqueue(T item)
        {
            int count;
            // The queue is only swapped for null under queueLock, so the null check and the Add
            // must share this lock to avoid adding to a list that Dispose is clearing.
            lock (queueLock)
            {
                if (queue == null)
                {
                    // A disposed batcher accepts nothing and returns 0, so callers can tell a
                    // dropped item from a queued one, which always returns at least 1.
                    return 0;
                }

                queue.Add(item);
                count = queue.Count;
            }

            // Signal runs outside queueLock so the two locks are never held together; the item is
            // already visible to the task before the wake flag is set.
            Signal();
            return count;
        }

        /// <summary>
        /// Signal the batcher to run
        /// </summary>
        public void Signal()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", processName, Stopwatch.GetTimestamp());
            }

            // wakeLock makes setting the flag and reading running one step, paired with the same
            // lock in TaskContinuationAction, so a signal never lands between the task's last
            // check and running being cleared.
            lock (wakeLock)
            {
                wakeEvent.Set();
                if (!running)
                {
                    StartTask();
                }
            }
        }

        /// <summary>
        /// Restarts the task.
        /// </summary>
        private void StartTask()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", processName, Stopwatch.GetTimestamp());
            }

            // running is set before the task starts so a second Signal under the same lock cannot
            // start a second task.
            running = true;
            // LongRunning asks for a dedicated thread because the task sleeps for whole seconds;
            // the continuation decides whether another round is needed.
            System.Threading.Tasks.Task.Factory.StartNew(TaskAction, System.Threading.Tasks.TaskCreationOptions.LongRunning).ContinueWith(TaskContinuationAction);
        }

        /// <summary>
        /// Sleeps, takes what is in the queue, and calls the logging function.
        /// </summary>
        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(name + " Batcher");
                if (traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", processName, Stopwatch.GetTimestamp());
                }

                // The loop keeps sleeping while new signals arrive, so a steady stream of items is
                // flushed only after a quiet period of at least one sleepTime. For example, with
                // sleepTime 1000 and an item every 500 ms, nothing is written until the items
                // stop.
                wakeEvent.Reset();
                do
                {
                    System.Threading.Thread.Sleep(sleepTime);
                }
                while (wakeEvent.WaitOne(0) == true);

                // A snapshot is taken and the list cleared under the lock, so the logging function
                // runs without holding queueLock and Enqueue is never blocked by slow output.
                T[] tracedData = null;
                lock (queueLock)
                {
                    if (queue != null)
                    {
                        tracedData = queue.ToArray();
                        queue.Clear();
                    }
                }

                if (tracedData != null && tracedData.Length > 0)
                {
                    // logAction is copied to a local because Dispose can set the field to null at
                    // any time.
                    Action<T[]> handler = logAction;
                    if (handler != null)
                    {
                        handler(tracedData);
                    }
                }

                if (traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", processName, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the logging function are only traced, so one failed batch does
                // not stop later batches.
                traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Chains on from task. Restarts the task if there is any data to be logged.
        /// </summary>
        /// <param name="task">Task we are continuing from</param>
        private void TaskContinuationAction(System.Threading.Tasks.Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", processName, Stopwatch.GetTimestamp());

                // Under wakeLock an unconsumed signal means items arrived after the task's last
                // check, so the task must run again or those items would wait for the next
                // Enqueue.
                lock (wakeLock)
                {
                    if (wakeEvent.WaitOne(0) == true)
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", processName, Stopwatch.GetTimestamp());
                        }

                        StartTask();
                    }
                    else
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", processName, Stopwatch.GetTimestamp());
                        }

                        // running is cleared only while wakeLock is held, so the next Signal is
                        // sure to start a fresh task.
                        running = false;

                        // Dispose left the event to this last run of the task.
                        if (queue == null)
                        {
                            wakeEvent.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Finalising this object. So we'd better make sure it has been disposed.
        /// </summary>
        ~LogBatcher()
        {
            // Dispose my resources with false because the managed ones are invalid by now.
            Dispose(false);
        }

        #region IDisposable implementation

        /// <summary>
        /// Dispose our data.
        /// </summary>
        public void Dispose()
        {
            // Dispose my resources and then tell the GC that it doesn't need to call the finalize which will reset us.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        /// <param name="disposing">
        /// Flag stating whether this is being called from the the Dispose method or the finalizer.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path touches managed state; from the finalizer the lock
            // and list may already be finalized.
            if (disposing)
            {
                lock (queueLock)
                {
                    if (queue != null)
                    {
                        queue.Clear();
                        // Setting the queue to null is the disposed marker that Enqueue and
                        // TaskAction both test.
                        queue = null;
                    }
                }

                logAction = null;

                // A running task still waits on the event; its continuation disposes it then.
                lock (wakeLock)
                {
                    if (!running)
                    {
                        wakeEvent.Dispose();
                    }
                }
            }
        }
        #endregion
    }
}
