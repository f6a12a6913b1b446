/*
 * Collects items added from any thread and hands them in one array to a callback once no new item
 * has arrived for a full interval. Add stores the item under the data lock and calls SetFlag,
 * which signals an auto-reset event and, under the flag lock, starts a long-running task if none
 * is running. The task sleeps while the event keeps being signalled, then takes and clears the
 * items and runs the callback. Its continuation restarts the task if data came in meanwhile,
 * otherwise marks it stopped. Dispose drops items and callback, and disposes the event unless a
 * running task's continuation must do so.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Batches work that should be done at a specific interval into a single operation.
    /// </summary>
    /// Based on EntLibContrib's Bacher
    /// http://entlibcontrib.codeplex.com/wikipage?title=Batching&referringTitle=Release%20Notes
    public class Batcher<T> : IDisposable

    {
        #region Constants

        /// <summary>
        /// Default wait in milliseconds between checks for newly added items.
        /// </summary>
        public const int DefaultInterval = 1000;

        #endregion

        #region Fields

        private readonly string _name = null;
        /// <summary>
        /// Guards _items; it is separate from _flagLock, which guards _isRunning and the starting
        /// and stopping of the task.
        /// </summary>
        private readonly object _dataLock = new object();
        private readonly TraceSource _traceSource = null;
        private readonly int _interval = 1000;
        private readonly object _flagLock = new object();
        /// <summary>
        /// Signalled by each SetFlag; the task polls it with WaitOne(0), which also resets it, to
        /// learn whether items arrived during its last sleep.
        /// </summary>
        private readonly AutoResetEvent _dataAddedEvent = new AutoResetEvent(false);
        private readonly string _processName = Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// Set to null by Dispose; afterwards Add returns 0 and the task finds no batch.
        /// </summary>
        private List<T> _items = new List<T>();
        private Action<T[]> _batchAction = null;
        private bool _isRunning = false;

        #endregion

        #region Constructors

        public Batcher(string name, TraceSource traceSource, Action<T[]> batchAction,
                       int interval = DefaultInterval)
        {
            _name = name;
            // Without a given source, one with level Off is used, so the ShouldTrace checks below
            // just return false.
            _traceSource = traceSource ?? new TraceSource("Batcher", SourceLevels.Off);
            _batchAction = batchAction;
            _interval = interval;
        }

        #endregion

        #region Methods

        public int Add(T item)
        {
            int count;

            lock (_dataLock)
            {
                // Returns the number of waiting items including this one, or 0 after disposal.
                if (_items == null) return 0;
                _items.Add(item);
                count = _items.Count;
            }

            // Called after the data lock is released, so the two locks are not held together here.
            SetFlag();
            return count;
        }

        public void SetFlag()
        {
            if (_traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                _traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", _processName,
                                        Stopwatch.GetTimestamp());

            bool lockTaken = false;

            try
            {
                Monitor.Enter(_flagLock, ref lockTaken);
                _dataAddedEvent.Set();

                // The event is set before this check, so a task that is already running sees the
                // signal and keeps waiting.
                if (!_isRunning)
                {
                    StartTask();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_flagLock);
                }
            }
        }

        private void StartTask()
        {
            if (_traceSource.Switch.ShouldTrace(TraceEventType.Information))
                _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", _processName,
                                        Stopwatch.GetTimestamp());

            // Set under _flagLock by the caller and cleared only when the continuation finds no
            // new signal, so at most one task runs at a time.
            _isRunning = true;
            Task.Factory.StartNew(TaskAction, TaskCreationOptions.LongRunning).ContinueWith(TaskContinuationAction);
        }

        private void TaskAction()

        {
            try
            {
                ThreadManager.AddAndSetDebugName(_name + " Batcher");

                if (_traceSource.Switch.ShouldTrace(TraceEventType.Start))
                    _traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", _processName,
                                            Stopwatch.GetTimestamp());

                // Clears the signal left by the Add that started the task, so the first sleep is
                // not repeated because of it.
                _dataAddedEvent.Reset();
                // Example with an interval of 1000 ms: items added at 0, 500 and 1200 ms make the
                // checks at 1000 and 2000 ms find the event set, so the batch of three runs after
                // the check at 3000 ms.
                do
                {
                    Thread.Sleep(_interval);
                } while (_dataAddedEvent.WaitOne(0));

                T[] batch = null;

                lock (_dataLock)
                {
                    if (_items != null)
                    {
                        // The copy is taken and the list cleared under the lock, so items added
                        // during the callback go into the next batch.
                        batch = _items.ToArray();
                        _items.Clear();
                    }
                }

                if (batch != null && batch.Length > 0)
                {
                    // Read into a local once, because Dispose may set the field to null
                    // concurrently.
                    Action<T[]> action = _batchAction;

                    if (action != null)
                    {
                        action(batch);
                    }
                }

                if (_traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                    _traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", _processName,
                                            Stopwatch.GetTimestamp());
            }
            catch (Exception e)
            {
                // Exceptions, including those from the callback, are only traced; the continuation
                // still runs and may restart the task.
                _traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void TaskContinuationAction(Task task)

        {
            try

            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");

                _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", _processName,
                                        Stopwatch.GetTimestamp());

                bool lockTaken = false;

                try
                {
                    Monitor.Enter(_flagLock, ref lockTaken);

                    // Covers items added after the task's last check; without this they would wait
                    // for the next Add.
                    if (_dataAddedEvent.WaitOne(0))
                    {
                        if (_traceSource.Switch.ShouldTrace(TraceEventType.Information))
                            _traceSource.TraceEvent(TraceEventType.Information, 0,
                                                    "{0} {1}: data added since batcher task finished, so restarting task",
                                                    _processName, Stopwatch.GetTimestamp());

                        StartTask();
                    }
                    else
                    {
                        if (_traceSource.Switch.ShouldTrace(TraceEventType.Information))
                            _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", _processName,
                                                    Stopwatch.GetTimestamp());

                        // Disposal of the event happens here under the same lock Dispose uses, so
                        // the event is disposed only after the task no longer waits on it.
                        _isRunning = false;

                        // Dispose left the event to this last run of the task.
                        if (_items == null)
                        {
                            _dataAddedEvent.Dispose();
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_flagLock);
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region IDisposable Members

        ~Batcher()
        {
            // Finalization passes false, which releases nothing.
            Dispose(false);
        }

        public void Dispose()

        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)

        {
            if (disposing)
            {
                lock (_dataLock)

                {
                    if (_items != null)

                    {
                        _items.Clear();
                        _items = null;
                    }
                }

                // A callback already in progress finishes, but later batches are not delivered.
                _batchAction = null;

                // A running task still waits on the event; its continuation disposes it then.
                lock (_flagLock)
                {
                    if (!_isRunning)
                    {
                        _dataAddedEvent.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
