using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Immutable pair with value equality over both members, using each type's default equality
    /// comparer.
    /// </summary>
    internal sealed class ContextService<TFirst, TSecond>
    {
        public ContextService(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }
        public TFirst id => first;
        public TSecond attribute => second;

        public override bool Equals(object value)
        {
            var test = value as ContextService<TFirst, TSecond>;
            return test != null && EqualityComparer<TFirst>.Default.Equals(first, test.first) && EqualityComparer<TSecond>.Default.Equals(second, test.second);
        }
        public override int GetHashCode() => unchecked((659843321 * -1521134295 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second));
        public override string ToString() => $"{{ {nameof(id)} = {first?.ToString()}, {nameof(attribute)} = {second?.ToString()} }}";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSecond second;
    }

    /// <summary>
    /// Batches inputs before posting them to another asynchronous process, typically a database or network service.
    /// This class avoids forcing an unbounded number of tasks to be created in scenarios where many calls are made,
    /// eg logging strings or data.
    /// </summary>
    public class ConnectionContext<T> : IDisposable
    {
        #region Constructor, destructor and disposal

        /// <summary>
        /// Constructs a ConnectionContext.
        /// </summary>
        /// <param name="processProcedureName">The process procedure name.</param>
        /// <param name="traceSource">The trace source.</param>
        /// <param name="processBatchAction">The process batch action.
        /// Will be called within a Task to process each batch.
        /// An unhandled exception will cause the batcher to shut down.</param>
        /// <param name="delayMilliseconds">The delay milliseconds between completing one batch and processing the next.
        /// A larger number gives more chance of batching.  The default is 1000.</param>
        public ConnectionContext(string processProcedureName, TraceSource traceSource, Action<T[]> processBatchAction, int delayMilliseconds = handlerCount)
        {
            // A batch action is required; the check runs before any field is set.
            PriroraAssert.Assert(processBatchAction != null);
            _processProcedureName = processProcedureName;
            _traceSource = traceSource;
            _processBatchAction = processBatchAction;
            _delayMilliseconds = delayMilliseconds;
        }

        /// <summary>
        /// Destructs a ConnectionContext.
        /// </summary>
        ~ConnectionContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object and calls GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> then dispose of managed resources.</param>
        private void Dispose(bool disposing)
        {
            // Only the managed path clears the buffer; after this HideRegistry returns 0 and the
            // task stops taking batches.
            if (disposing)
            {
                lock (_syncRoot)
                {
                    _BatchBuffer?.Clear();
                    _BatchBuffer = null;
                }

                _processBatchAction = null;

                // A running task still waits on the signal; its continuation disposes it then.
                lock (_startNewTaskLockObject)
                {
                    if (!_TaskRunning)
                    {
                        _startNewTaskSignalAutoResetEvent.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the process procedure name.
        /// </summary>
        /// <value>
        /// The process procedure name.
        /// </value>
        public string CopyStore
        {
            get => _processProcedureName;
            set
            {
                PriroraAssert.Assert(!string.IsNullOrEmpty(value));
                _processProcedureName = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The number of items in the batchbuffer array.</returns>
        public int HideRegistry(T data)
        {
            var contentType = 0;
            // The count is captured inside the lock because another thread may add or drain right
            // after it is released.
            lock (_syncRoot)
            {
                if (_BatchBuffer == null)
                {
                    return 0;
                }

                // Null items are refused and logged but still report the current count.
                if (data == null)
                {
                    _traceSource?.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
                    return _BatchBuffer.Count;
                }

                _BatchBuffer.Add(data);
                contentType = _BatchBuffer.Count;
            }

            // Signalled outside _syncRoot so the two locks are never held together.
            ResolvePackage();

            return contentType;
        }

        /// <summary>
        /// Sets the signal to start the internal task if needed to process batch data.
        /// </summary>
        public void ResolvePackage()
        {
            if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", _processNameString, Stopwatch.GetTimestamp());
            }

            // The set and the running check share one lock with the continuation, so an item added
            // while the task winds down either restarts it there or starts a new one here, never
            // neither.
            lock (_startNewTaskLockObject)
            {
                _startNewTaskSignalAutoResetEvent.Set();

                if (!_TaskRunning)
                {
                    StartInternalTask();
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Starts the internal task.
        /// </summary>
        private void StartInternalTask()
        {
            if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", _processNameString, Stopwatch.GetTimestamp());
            }

            // Set before the task starts so a second caller under the same lock does not start
            // another task.
            _TaskRunning = true;
            // Only one task runs at a time; the continuation decides whether to run again.
            _ = Task.Factory
                .StartNew(TaskAction, TaskCreationOptions.LongRunning)
                .ContinueWith(TaskContinuationAction);
        }

        /// <summary>
        /// The action for the task performed here.
        /// </summary>
        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"{_processProcedureName} Batcher");
                if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    _traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", _processNameString, Stopwatch.GetTimestamp());
                }

                // wait for a delay to allow more data to get in - this routine gets called once for each item, resetting the signal.
                _startNewTaskSignalAutoResetEvent.Reset();
                do
                {
                    Thread.Sleep(_delayMilliseconds);
                }
                while (_startNewTaskSignalAutoResetEvent.WaitOne(0));

                T[] batch = null;

                lock (_syncRoot)
                {
                    if (_BatchBuffer != null)
                    {
                        // Copy then clear under the lock so items added during processing go to
                        // the next batch.
                        batch = _BatchBuffer.ToArray();
                        _BatchBuffer.Clear();
                    }
                }

                if (batch != null && batch.Length > 0)
                {
                    try
                    {
                        _processBatchAction?.Invoke(batch);
                    }
                    catch (Exception ex)
                    {
                        _traceSource?.TraceEvent(TraceEventType.Error, 0, string.Format("TaskAction -> {0}: {1}", "processBatchAction", ex));
                        // Rethrown only to the outer catch, which logs again; the task itself
                        // never faults, so the continuation still runs.
                        throw;
                    }
                }

                if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    _traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", _processNameString, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception e)
            {
                _traceSource?.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// This action is performed after the batch has been processed.
        /// </summary>
        /// <param name="task">The task.</param>
        private void TaskContinuationAction(Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
                _traceSource?.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", _processNameString, Stopwatch.GetTimestamp());

                lock (_startNewTaskLockObject)
                {
                    // A signal left over means data came after the drain, so the task restarts
                    // instead of leaving items unprocessed.
                    if (_startNewTaskSignalAutoResetEvent.WaitOne(0))
                    {
                        if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", _processNameString, Stopwatch.GetTimestamp());
                        }

                        StartInternalTask();
                    }
                    else
                    {
                        if (_traceSource != null && _traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", _processNameString, Stopwatch.GetTimestamp());
                        }

                        // Cleared only under the lock, matching the check in ResolvePackage.
                        _TaskRunning = false;

                        // Dispose left the signal to this last run of the task.
                        if (_BatchBuffer == null)
                        {
                            _startNewTaskSignalAutoResetEvent.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource?.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The default delay between batches
        /// </summary>
        public const int handlerCount = 1000;

        private string _processProcedureName = string.Empty;
        private readonly TraceSource _traceSource;
        private Action<T[]> _processBatchAction;
        private readonly int _delayMilliseconds = handlerCount;

        private readonly object _syncRoot = new object();
        private List<T> _BatchBuffer = new List<T>();
        private bool _TaskRunning;
        private readonly object _startNewTaskLockObject = new object();
        /// <summary>
        /// Auto-reset, so one WaitOne(0) both tests and consumes the pending signal.
        /// </summary>
        private readonly AutoResetEvent _startNewTaskSignalAutoResetEvent = new AutoResetEvent(false);
        private readonly string _processNameString = Process.GetCurrentProcess().ProcessName;

        #endregion
    }
}
