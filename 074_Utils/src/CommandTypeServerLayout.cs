/*
 * Gathers items from any thread and passes them to a callback in batches once additions have
 * paused for a set delay. ExitActivator appends under itemsLock, then SortReference signals
 * dataAdded and, under flagLock, starts a background task if none is running. The task waits until
 * a whole delay passes with no new signal, swaps the pending list into an array and calls the
 * batch action outside the lock. Its continuation restarts the task if items arrived meanwhile,
 * otherwise clears taskRunning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;


namespace PRIRORA.UtilsLib
{
    public class CommandTypeServerLayout<T> : IDisposable
    {
        /// <summary>
        /// Default delay in milliseconds, passed to Thread.Sleep, so a batch goes out no sooner
        /// than one second after the last signal.
        /// </summary>
        public const int nextPropStore = 1000;
        private readonly TraceSource traceSource;
        private Action<T[]> batchAction;
        /// <summary>
        /// Set in StartTask and cleared by the continuation when it finds no new signal; read and
        /// written only under flagLock, so at most one task runs at a time.
        /// </summary>
        private bool taskRunning;
        private readonly object itemsLock = new object();
        private List<T> items = new List<T>();
        private readonly int delay = nextPropStore;
        private readonly object flagLock = new object();
        /// <summary>
        /// Auto-reset, so each WaitOne(0) that finds it set also clears it; the task uses this to
        /// detect additions made during its sleep.
        /// </summary>
        private readonly AutoResetEvent dataAdded = new AutoResetEvent(false);
        private readonly string processName = Process.GetCurrentProcess().ProcessName;
        private string name = string.Empty;


        /// <summary>
        /// A null traceSource is replaced by a source at level Off, so the trace calls below need
        /// no null checks.
        /// </summary>
        public CommandTypeServerLayout(string name, TraceSource traceSource, Action<T[]> batchAction, int delay = nextPropStore)
        {
            this.name = name;
            this.traceSource = traceSource ?? new TraceSource("CommandTypeServerLayout", SourceLevels.Off);
            this.batchAction = batchAction;
            this.delay = delay;
        }


        public string DisableWindow
        {
            get { return this.name; }
            set { this.name = value; }
        }


        /// <summary>
        /// Returns the number of pending items including this one, or 0 after Dispose; flagLock is
        /// taken only after itemsLock is released, so the two are never held together here.
        /// </summary>
        public int ExitActivator(T item)
        {
            int count;
            lock (this.itemsLock)
            {
                if (this.items == null) return 0; // if the batcher is disposed, we can't do anything, so get out of here.
                this.items.Add(item);
                count = this.items.Count;
            }
            this.SortReference();
            return count;
        }


        /// <summary>
        /// Sets the signal before checking taskRunning, so a sleeping task extends its wait and a
        /// finishing one is restarted by its continuation.
        /// </summary>
        public void SortReference()
        {
            if (this.traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                this.traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag",
                                        this.processName, Stopwatch.GetTimestamp());
            lock (this.flagLock)
            {
                this.dataAdded.Set();
                if (this.taskRunning) return;
                this.StartTask();
            }
        }


        /// <summary>
        /// Callers hold flagLock; setting taskRunning before the task starts stops a second caller
        /// from starting another.
        /// </summary>
        private void StartTask()
        {
            if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
                this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task",
                                        this.processName, Stopwatch.GetTimestamp());
            this.taskRunning = true;
            Task.Factory.StartNew(this.TaskAction, TaskCreationOptions.LongRunning).ContinueWith(this.TaskContinuationAction);
        }


        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(this.name + " Batcher");
                if (this.traceSource.Switch.ShouldTrace(TraceEventType.Start))
                    this.traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started",
                                            this.processName, Stopwatch.GetTimestamp());

                // Drops any signal from before the start, so only additions during the sleeps
                // prolong the wait. With delay 1000, an item at 400 ms sets the event; the first
                // sleep ends at 1000, WaitOne(0) consumes the signal, and a second sleep runs to
                // 2000, after which the loop ends if nothing else arrived.
                this.dataAdded.Reset();
                do
                {
                    Thread.Sleep(this.delay);
                } while (this.dataAdded.WaitOne(0));

                // The list is copied and cleared under itemsLock, and the action runs after the
                // lock is released, so ExitActivator is not blocked while a batch is processed.
                T[] batch = null;
                lock (this.itemsLock)
                {
                    if (this.items != null)
                    {
                        batch = this.items.ToArray();
                        this.items.Clear();
                    }
                }
                if (batch != null && batch.Length > 0)
                {
                    Action<T[]> action = this.batchAction;
                    if (action != null)
                        action(batch);
                }

                if (this.traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                    this.traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished",
                                            this.processName, Stopwatch.GetTimestamp());
            }
            catch (Exception e)
            {
                this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// A signal seen here means items came in after the list was swapped, and a new task is
        /// started to send them.
        /// </summary>
        private void TaskContinuationAction(Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
                this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished",
                                        this.processName, Stopwatch.GetTimestamp());

                lock (this.flagLock)
                {
                    if (this.dataAdded.WaitOne(0))
                    {
                        if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
                            this.traceSource.TraceEvent(TraceEventType.Information, 0,
                                                    "{0} {1}: data added since batcher task finished, so restarting task",
                                                    this.processName, Stopwatch.GetTimestamp());
                        this.StartTask();
                        return;
                    }

                    if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", this.processName,
                                                Stopwatch.GetTimestamp());
                    this.taskRunning = false;
                    // Dispose left the event to this last run of the task.
                    if (this.items == null)
                        this.dataAdded.Dispose();
                }
            }
            catch (Exception e)
            {
                this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        /// <summary>
        /// Calls Dispose(false), which returns at once, so finalization releases nothing.
        /// </summary>
        ~CommandTypeServerLayout()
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
            // Only an explicit Dispose clears state; with items null, later ExitActivator calls
            // return 0 and the next task collects no batch.
            if (!disposing) return;
            lock (this.itemsLock)
            {
                if (this.items != null)
                {
                    this.items.Clear();
                    this.items = null;
                }
            }
            this.batchAction = null;
            lock (this.flagLock)
            {
                // A running task still waits on the event; its continuation disposes it then.
                if (!this.taskRunning)
                    this.dataAdded.Dispose();
            }
        }
    }
}
