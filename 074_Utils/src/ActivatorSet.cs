using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>Represents a component for batching data.</summary>
    /// <typeparam name="T0">The type of the data to batch.</typeparam>
    public class ActivatorSet<T0> : IDisposable
    {
        /// <summary>The default timeout to wait when batching.</summary>
        public const int DefaultBatchTimeout = 1000;

        /// <summary>Holds the trace source to use.</summary>
        private readonly TraceSource _traceSource;

        /// <summary>Holds the timeout to wait when batching.</summary>
        private readonly int _batchTimeout = DefaultBatchTimeout;

        /// <summary>Synchronization object for the batching data.</summary>
        private readonly object _batchSyncObject = new object();

        /// <summary>The batching action to invoke.</summary>
        private Action<T0[]> _batchAction;

        /// <summary>The data being batched.</summary>
        private List<T0> _batch = new List<T0>();

        /// <summary>The name of the source being batched.</summary>
        private readonly string _sourceName = Process.GetCurrentProcess().ProcessName;

        /// <summary>The name of the batcher.</summary>
        private string _name = string.Empty;

        /// <summary>Whether the batching task is running.</summary>
        private bool _isRunning;

        /// <summary>Synchronization object for the batching task.</summary>
        private readonly object _syncTask = new object();

        /// <summary>The event used to signal more data to batch.</summary>
        private readonly AutoResetEvent _moreData = new AutoResetEvent(false);

        /// <summary>Initializes a new instance of the <see cref="ActivatorSet{T0}" /> class.</summary>
        /// <param name="name">The name of the batcher.</param>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="batchAction">The action to execute when batching data.</param>
        /// <param name="batchTimeout">The batch timeout.</param>
        public ActivatorSet(string name, TraceSource traceSource, Action<T0[]> batchAction, int batchTimeout = DefaultBatchTimeout)
        {
            // The name is stored as given and is used only in the name passed at the start of each
            // batcher task.
            NetworkInvoker.ExitContext(batchAction != null);

            _name = name;
            _traceSource = traceSource;
            _batchAction = batchAction;
            _batchTimeout = batchTimeout;
        }

        /// <summary>Gets or sets the name of the batcher.</summary>
        /// <value>The name of the batcher.</value>
        public string RemoveView
        {
            get
            {
                return _name;
            }
            set
            {
                NetworkInvoker.ExitContext(!string.IsNullOrEmpty(value));

                _name = value;
            }
        }

        /// <summary>Adds data to the batch.</summary>
        /// <param name="data">The data to batch.</param>
        /// <returns>The number of items to be batched.</returns>
        public int BatchBuildNetwork(T0 data)
        {
            int count;

            // A null _batch means the instance has been disposed, so adds after Dispose are
            // dropped and 0 is returned.
            lock (_batchSyncObject)
            {
                if (_batch == null)
                {
                    return 0;
                }

                // Null items are not stored and do not signal or start the task. The current count
                // is still returned.
                if (data == null)
                {
                    if (_traceSource != null)
                    {
                        _traceSource.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
                    }

                    return _batch.Count;
                }

                _batch.Add(data);
                
                count = _batch.Count;
            }

            // Called outside _batchSyncObject so the two locks are never held together by this
            // path.
            NavigateForm();
            
            return count;
        }

        /// <summary>Signals more data and ensures the batching task is running.</summary>
        public void NavigateForm()
        {
            ////
            //// Signal more data (calls will just not wait on the event and will turn non-blocking)
            ////
            
            if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _traceSource.TraceEvent(TraceEventType.Verbose, default(int), "{0} {1}: batcher setting flag", _sourceName, Stopwatch.GetTimestamp());
            }

            ////
            //// Ensure task is running
            ////
            
            lock (_syncTask)
            {
                // The event is set under _syncTask, the same lock the continuation holds while it
                // checks the event and clears _isRunning. Any item added after the continuation's
                // check either finds _isRunning false or is seen by that check.
                _moreData.Set();

                // At most one batcher task runs at a time. _isRunning is only read and written
                // under _syncTask.
                if (!_isRunning)
                {
                    StartTask();
                }
            }
        }

        /// <summary>
        /// Callers must hold _syncTask. Both NavigateForm and TaskContinuationAction call this
        /// inside that lock.
        /// </summary>
        private void StartTask()
        {
            if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                _traceSource.TraceEvent(TraceEventType.Information, default(int), "{0} {1}: starting batcher task", _sourceName, Stopwatch.GetTimestamp());
            }

            _isRunning = true;

            // LongRunning because the task mostly sleeps. The continuation runs whether the task
            // completes or faults.
            Task.Factory.StartNew(TaskAction, TaskCreationOptions.LongRunning)
                        .ContinueWith(TaskContinuationAction);
        }

        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(_name + " Batcher");

                if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    _traceSource.TraceEvent(TraceEventType.Start, default(int), "{0} {1}: batcher task started", _sourceName, Stopwatch.GetTimestamp());
                }
                
                ////
                //// Initial delay
                ////
                
                // Cleared first: the add that started the task has already set the event.
                _moreData.Reset();

                do
                {
                    // Quiet period: keep sleeping while any add signalled during the last sleep.
                    // WaitOne(0) also resets the AutoResetEvent. With the
                    // default 1000 ms, items at 0, 500 and 1800 ms are delivered together at about
                    // 3000 ms.
                    Thread.Sleep(_batchTimeout);
                }
                while (_moreData.WaitOne(0));

                ////
                //// Get batch
                ////
                
                T0[] batch = null;

                lock (_batchSyncObject)
                {
                    if (_batch != null)
                    {
                        // Snapshot and clear under the lock. Items added while the callback runs
                        // go into the next batch.
                        batch = _batch.ToArray();
                        _batch.Clear();
                    }
                }

                ////
                //// Process batch
                ////
                
                if (batch != null && batch.Length > 0)
                {
                    // Read once into a local because Dispose can set _batchAction to null while
                    // this task runs.
                    var batchAction = _batchAction;

                    if (batchAction != null)
                    {
                        try
                        {
                            batchAction(batch);
                        }
                        catch (Exception ex)
                        {
                            if (_traceSource != null)
                            {
                                _traceSource.TraceEvent(TraceEventType.Error, default(int), string.Format(@"TaskAction -> {0}: {1}", "processBatchAction", ex));
                            }

                            // Rethrown to the outer catch, which logs it again and swallows it.
                            // The continuation therefore still decides whether to restart.
                            throw;
                        }
                    }
                }

                if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    _traceSource.TraceEvent(TraceEventType.Stop, default(int), "{0} {1}: batcher task finished", _sourceName, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception ex)
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, default(int), @"TaskAction: {0}", ex);
                }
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

                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, default(int), "{0} {1}: update task finished", _sourceName, Stopwatch.GetTimestamp());
                }

                lock (_syncTask)
                {
                    ////
                    //// Check if there's more data, and restart the task if so
                    ////
                    
                    if (_moreData.WaitOne(0))
                    {
                        if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _traceSource.TraceEvent(TraceEventType.Information, default(int), "{0} {1}: data added since batcher task finished, so restarting task", _sourceName, Stopwatch.GetTimestamp());
                        }

                        StartTask();
                    }
                    else
                    {
                        if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _traceSource.TraceEvent(TraceEventType.Information, default(int), "{0} {1}: all done", _sourceName, Stopwatch.GetTimestamp());
                        }

                        // Cleared under _syncTask so the next NavigateForm sees it and starts a
                        // new task.
                        _isRunning = false;

                        // Dispose left the event to this last run of the task.
                        if (_batch == null)
                        {
                            _moreData.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_traceSource != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, default(int), @"TaskContinuationAction: {0}", ex);
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>Disposes the instance.</summary>
        public void Dispose()
        {
            ViewFunction(true);
        }

        /// <summary>Disposes the instance.</summary>
        /// <param name="disposing">Whether disposing or not.</param>
        protected virtual void ViewFunction(bool disposing)
        {
            // There is no finalizer in this class, so the false path only serves overrides.
            if (!disposing)
            {
                return;
            }

            lock (_batchSyncObject)
            {
                if (_batch != null)
                {
                    _batch.Clear();
                    // Nulling the list marks the instance disposed. Later adds return 0, and a
                    // running task finds no batch to deliver.
                    _batch = null;
                }
            }

            // A task already holding its local copy of the action may still invoke it once.
            _batchAction = null;

            // A running task still waits on the event; its continuation disposes it then.
            lock (_syncTask)
            {
                if (!_isRunning)
                {
                    _moreData.Dispose();
                }
            }
        }
    }
}
