using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
namespace PRIRORA.UtilsLib
{
    // Handy class to help when, for example, a listener is chatty and the handler
    // is potentially expensive.  We don't need to do all this work on each message,
    // so batch them up.
    public class NodeLoader<T> : IDisposable
    {
        /// <summary>
        /// Used both as the default batch size argument and as the default sleep in milliseconds;
        /// the same number serves both roles.
        /// </summary>
        public const int MaxBatchSize = 1000;
        private readonly TraceSource _traceSource;
        private readonly string _processName = Process.GetCurrentProcess().ProcessName;
        private readonly object _startLock = new object();
        private readonly object _itemsLock = new object();
        private string _name = string.Empty;
        private readonly AutoResetEvent _dataAdded = new AutoResetEvent(false);
        /// <summary>
        /// Passed straight to Thread.Sleep, so this value is milliseconds between checks, not an
        /// item count; for example 1000 means each quiet period lasts at least one second.
        /// </summary>
        private readonly int _batchInterval = MaxBatchSize;
        private Action<T[]> _action;
        private bool _active;
        /// <summary>
        /// Set to null only on dispose; every reader checks for null under _itemsLock so adds after
        /// dispose are dropped.
        /// </summary>
        private List<T> _items = new List<T>();

        public string SearchDeployment { get { return _name; } set { _name = value; } }

        /// <summary>
        ///   Create an instance, use it to marshal your item(s) onto a thread which commits them using the specified delegate
        /// </summary>
        /// <param name="name"> A string tag - used to clone the thread when starting the batcher task</param>
        /// <param name="traceSource"> Use the specified trace source, sometimes used for logging, sometimes just used at startup in tests when logging has not necessarily been enabled. </param>
        /// <param name="action"> Detect a system event and dispatch an action - conceptually asynchronous, persisting data, the delegate itself is responsible for any error trapping </param>
        /// <param name="batchInterval"> The size of the batches we collect beforer invoking the delegate when under sustained load, the higher you can go before the commit operation overun, the better.  Use related performance counters to fine tune this parameter for your architecture </param>
        public NodeLoader(string name, TraceSource traceSource, Action<T[]> action, int batchInterval = MaxBatchSize)
        {
            _name = name;
            _traceSource = traceSource ?? new TraceSource("NodeLoader", SourceLevels.Off);
            _action = action;
            _batchInterval = batchInterval;
        }


        /// <summary>
        /// Returns the queue length including this item, or 0 once disposed; the item is added
        /// before signalling so the batcher cannot wake and miss it.
        /// </summary>
        public int CleanContext(T item)
        {
            int count;
            lock (_itemsLock)
            {
                if (_items == null)
                {
                    return 0;
                }
                _items.Add(item);
                count = _items.Count;
            }
            // Called outside _itemsLock so the two locks are never held together by this path.
            UnregisterNode();
            return count;
        }

        public void UnregisterNode()
        {
            // We don't want to raise multiple start exceptions, so hold a lock.  We also want to avoid a situation
            // where we set the signal between the instance starting and shutting down while leaving _active true, i.e.
            // causing dispatch to seem to suceed without anything actually being sent.
            if (_traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) { _traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", _processName, Stopwatch.GetTimestamp()); }


            lock (_startLock)
            {
                // The signal is set inside _startLock so the continuation cannot read an unset
                // event and clear _active while this caller skips starting a task.
                _dataAdded.Set();
                if (!_active)
                {
                    StartBatcherTask();
                }
            }
        }

        private void StartBatcherTask()
        {
            if (_traceSource.Switch.ShouldTrace(TraceEventType.Information)) { _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", _processName, Stopwatch.GetTimestamp()); }

            // Set before the task starts so a concurrent caller holding _startLock after this sees
            // the batcher as running and does not start a second one.
            _active = true;
            Task.Factory.StartNew(TaskAction, TaskCreationOptions.LongRunning) // LongRunning since we're likely to sleep for a long time
                .ContinueWith(TaskContinuationAction);


        }

        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(_name + " Batcher");

                if (_traceSource.Switch.ShouldTrace(TraceEventType.Start)) { _traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", _processName, Stopwatch.GetTimestamp()); }
                // Keeps sleeping while items keep arriving: each wake-up that finds the event set
                // consumes it and sleeps again, so a steady stream delays the flush until a full
                // quiet interval passes.
                _dataAdded.Reset();
                do
                {
                    Thread.Sleep(_batchInterval);
                }
                while (_dataAdded.WaitOne(0));

                T[] batch = null;
                lock (_itemsLock) // Copy the list, then clear it, commit that information outside the lock
                {
                    if (_items != null)
                    {
                        // The snapshot is taken and the list cleared in one lock, so items added
                        // afterwards go to the next batch and none are handed over twice.
                        batch = _items.ToArray();
                        _items.Clear();
                    }
                }
                if (batch != null && batch.Length != 0)
                {
                    // Copied to a local because Dispose may null _action between the check and the
                    // call.
                    var action = _action;
                    if (action != null)
                    {
                        action(batch);
                    }
                }

                if (_traceSource.Switch.ShouldTrace(TraceEventType.Stop)) { _traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", _processName, Stopwatch.GetTimestamp()); }
            }
            catch (Exception issue)
            {
                // Errors from the handler end this run but not the batcher; the continuation still
                // decides whether to restart.
                _traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", issue);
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
                _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", _processName, Stopwatch.GetTimestamp());

                lock (_startLock)
                {
                    // A signal left set here means an item arrived after the sleep loop ended; it
                    // may already be in the flushed batch, in which case the restart flushes an
                    // empty list and stops.
                    if (_dataAdded.WaitOne(0))
                    {
                        if (_traceSource.Switch.ShouldTrace(TraceEventType.Information)) { _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", _processName, Stopwatch.GetTimestamp()); }


                        StartBatcherTask();

                    }
                    else
                    {
                        if (_traceSource.Switch.ShouldTrace(TraceEventType.Information)) { _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", _processName, Stopwatch.GetTimestamp()); }

                        // Cleared only under _startLock, paired with the check in UnregisterNode,
                        // so a later add always starts a new task.
                        _active = false;

                        // Dispose left the event to this last run of the task.
                        if (_items == null)
                        {
                            _dataAdded.Dispose();
                        }
                    }
                }
            }
            catch (Exception invExp)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", invExp);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

        }

        ~NodeLoader()
        {
            // Only managed state is released on dispose, so the finalizer has nothing to do.
            DetachContext(false);
        }

        public void Dispose()
        {
            // Pending items are discarded, not flushed; a running batcher then finds a null list
            // and sends nothing.
            DetachContext(true);
            GC.SuppressFinalize(this);
        }

        private void DetachContext(bool disposing /* typically true */)
        {
            if (disposing)
            {
                lock (_itemsLock)
                {
                    if (_items != null)
                    { _items.Clear(); _items = null; }
                }

                _action = null;

                // A running task still waits on the event; its continuation disposes it then.
                lock (_startLock)
                {
                    if (!_active)
                    {
                        _dataAdded.Dispose();
                    }
                }
            }
        }
    }

}
