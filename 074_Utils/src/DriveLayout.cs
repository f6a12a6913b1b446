using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Batched work manager that aggregates work until a gap is reached, then executes all
    /// aggregated work at once. Subsequent work comes in will restart the gap timer.
    /// </summary>
    /// <typeparam name="T">batched value type</typeparam>
    public class DriveLayout<T> : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveLayout{T}"/> class.
        /// </summary>
        /// <param name="identifier">Identifier for this batcher instance in logging output.</param>
        /// <param name="traceSource">TraceSource for batcher logging.</param>
        /// <param name="handler">delegate called when a batch of values needs to be processed.</param>
        /// <param name="gap">how long after the last piece of work is received before it can be processed.</param>
        public DriveLayout(string identifier, TraceSource traceSource, Action<T[]> handler, int gap = colorEnabled)
        {
            // The identifier is copied into the worker thread's name on each run, so changing it
            // later only affects later runs.
            this.identifier = identifier;
            this.traceSource = traceSource ?? new TraceSource("DriveLayout", SourceLevels.Off);
            // The handler may be null; a batch that has no handler when it is flushed is drained
            // and discarded.
            this.handler = handler;
            this.gap = gap;
        }

        /// <summary>
        /// default timer is 1 second
        /// </summary>
        public const int colorEnabled = 1000;

        /// <summary>
        /// Gets or sets the identifier of this batcher.
        /// </summary>
        public string CloneDirectory
        {
            get { return identifier; }
            set { identifier = value; }
        }

        /// <summary>
        /// Adds an item of work to the current batch.
        /// </summary>
        /// <param name="item">work to batch up</param>
        /// <returns>The size of the batch after the item is added.</returns>
        public int UncheckNode(T item)
        {
            int count;
            lock (valuesLock)
            {
                // After Dispose the list is null, so items added later are dropped and 0 is
                // returned instead of a count.
                if (pendingValues == null) return 0;

                pendingValues.Add(item);
                count = pendingValues.Count;
            }
            // Signalling outside valuesLock keeps the two locks from being held together, so this
            // path and the worker never lock in opposite orders.
            RegisterEditor();
            return count;
        }

        /// <summary>
        /// Causes next batch of work to be queued up after appropriate delay.
        /// </summary>
        public void RegisterEditor()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", processName, Stopwatch.GetTimestamp());
            }
            // taskLock makes the check of taskRunning and the start of a task one step, so two
            // callers cannot both start a worker.
            lock (taskLock)
            {
                // either a new set of work needs to be given to a task
                // or the running task will recognize the new set of work
                // it should be safe to ignore the return value
                // Either the task will be set so it runs the next iteration
                // or this method will create a new task starting immediately
                workSignal.Set();

                // if there is no work task running, start one
                if (!taskRunning)
                {
                    StartTask();
                }
            }
        }

        private void StartTask()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", processName, Stopwatch.GetTimestamp());
            }

            // Start a value task, then continue with another task once it has gathered values
            taskRunning = true;

            // LongRunning gives the worker its own thread, because it sleeps for whole gaps. The
            // continuation decides under taskLock whether another run is needed.
            Task.Factory
                .StartNew(TaskAction, TaskCreationOptions.LongRunning)
                .ContinueWith(TaskContinuationAction);
        }

        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(identifier + " Batcher");
                if (traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", processName, Stopwatch.GetTimestamp());
                }

                // Each pass sleeps one gap and loops while the signal was set during the sleep.
                // WaitOne(0) also resets the auto-reset event. Items arriving every 500 ms with a
                // 1000 ms gap keep the batch open until 1000 ms pass with none.
                workSignal.Reset();
                do
                {
                    // wait for more items to be added
                    Thread.Sleep(gap);

                    // once there are no more items, exit the loop
                } while (workSignal.WaitOne(0));

                // The list is copied and cleared under the lock, so items added while the handler
                // runs go into the next batch and none are handled twice.
                T[] values = null;
                lock (valuesLock)
                {
                    if (pendingValues != null)
                    {
                        values = pendingValues.ToArray();
                        pendingValues.Clear();
                    }
                }

                if (values != null && values.Length > 0)
                {
                    // The handler is read once into a local because Dispose can null the field
                    // while this thread is running.
                    var currentHandler = handler;
                    if (currentHandler != null)
                    {
                        currentHandler(values);
                    }
                }
                if (traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", processName, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception e)
            {
                // Exceptions from the handler are only traced, so the continuation still runs and
                // taskRunning is still cleared or the task restarted.
                traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                // Runs even after a failure, pairing the ExitProject call made at the start.
                ThreadManager.ClearDebugName();
            }
        }

        private void TaskContinuationAction(Task task)
        {
            try
            {
                // after the working task finishes, this task will trigger to decide if the batcher task needs to wait again
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", processName, Stopwatch.GetTimestamp());

                lock (taskLock)
                {
                    // if the work signal has been set again, it means more values have come in
                    // so signal a new task to handle it
                    if (workSignal.WaitOne(0))
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", processName, Stopwatch.GetTimestamp());
                        }
                        StartTask();
                    }

                    // finish
                    else
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", processName, Stopwatch.GetTimestamp());
                        }
                        // Clearing this under taskLock means the next RegisterEditor call starts a
                        // fresh worker.
                        taskRunning = false;

                        // Dispose left the signal to this last run of the task.
                        if (pendingValues == null)
                        {
                            workSignal.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~DriveLayout()
        {
            Dispose(false);
        }

        /// <summary>
        /// Drops pending values and the batch handler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the pending values and the batch handler when disposing.
        /// </summary>
        /// <param name="disposing">true when called from <see cref="Dispose()"/>.</param>
        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing, because the list and the handler are managed
            // objects.
            if (!disposing) return;
            lock (valuesLock)
            {
                if (pendingValues != null)
                {
                    pendingValues.Clear();
                    pendingValues = null;
                }
            }
            handler = null;
            // A running task still waits on the signal; its continuation disposes it then.
            lock (taskLock)
            {
                if (!taskRunning)
                {
                    workSignal.Dispose();
                }
            }
        }

        private readonly int gap;
        private readonly object taskLock = new object();
        private readonly TraceSource traceSource;
        private readonly AutoResetEvent workSignal = new AutoResetEvent(false);
        private readonly string processName = Process.GetCurrentProcess().ProcessName;
        private Action<T[]> handler;
        private string identifier = string.Empty;
        private bool taskRunning;
        private List<T> pendingValues = new List<T>();
        private readonly object valuesLock = new object();
    }
    /// <summary>
    /// Options Serializer.
    /// </summary>
    public static class OptionsSerializer
    {
        /// <summary>
        /// Adds all items to the collection.
        /// </summary>
        /// <typeparam name="TSource">The type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        public static void BatchBuildMenu<TSource>(this ICollection<TSource> collection, IEnumerable<TSource> items)
        {
            foreach (TSource item in items)
                collection.Add(item);
        }
    }
}
