/*
 * Runs a caller-supplied action on each enqueued item, in arrival order, on one dedicated
 * background thread. Enqueue adds the item under _sync and signals an auto-reset event; the worker
 * wakes, drains every queued item, then waits again. An optional maximum depth drops items once
 * the queue is full, logging once per overflow episode. Dispose clears the enabled flag and
 * signals the worker, which stops and disposes any leftover items that implement IDisposable.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Processes queue items on a different thread.
    /// </summary>
    /// <typeparam name="T">The type of the queue item.</typeparam>
    public sealed class PcDataQueue<T> : IDisposable, QueueManager.IQueue
    {
        readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        readonly AutoResetEvent _wait = new AutoResetEvent(false);
        readonly string _name;
        private int _maxDepth;
        /// <summary>
        /// Set on the first dropped item so the error is logged once, and cleared only after the
        /// worker empties the queue.
        /// </summary>
        private bool _maxDepthReached;
        private int _deepestDepth;

        private readonly TraceSource _log;
        private readonly Action<T> _action;
        private bool _enabled;
        private readonly object _sync = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="PcDataQueue{T}"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="log">The log.</param>
        /// <param name="action">The action.</param>
        /// <param name="priority">The priority.</param>

        public PcDataQueue(string name,
            TraceSource log,
            Action<T> action,
            ThreadPriority priority = ThreadPriority.Normal)
        {
            _name = name;
            _log = log;
            _action = action;
            _enabled = true;
            // Background, so a running worker does not keep the process alive; the worker may
            // begin consuming before this queue is registered with QueueManager.
            Thread worker = new Thread(Consume) { IsBackground = true, Name = name, Priority = priority };
            ThreadManager.Add(worker);
            worker.Start();
            QueueManager.Add(this);
        }

        /// <summary>
        /// Zero, the default, means no limit. With a limit of 3 and three items waiting, a fourth
        /// Enqueue drops its item.
        /// </summary>
        public void SetMaxDepth(int maxDepth)
        {
            _maxDepth = maxDepth;
        }

        #region QueueManager.IQueue Members

        public string ThreadName => _name;

        public int CurrentDepth => _queue.Count;

        public int DeepestDepth => _deepestDepth;

        public int? MaxDepth => _maxDepth != 0 ? _maxDepth : (int?)null;

        public bool Running => _enabled;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The unlocked check skips the lock when already disposed; the check inside the lock
            // settles a race between two Dispose calls.
            if (!_enabled)
                return;
            lock (_sync)
            {
                if (!_enabled)
                    return;
                _enabled = false;
                // Wakes the worker so it sees the cleared flag instead of waiting indefinitely.
                _wait.Set();
            }
            QueueManager.Remove(this);
        }

        #endregion

        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.InvalidOperationException">You can't add things to a PcQueue which has been disposed.</exception>
        public void Enqueue(T item)
        {
            // Holding _sync across the flag check and the add means no item can slip in between
            // Dispose clearing the flag and the worker's final cleanup, which takes the same lock.
            lock (_sync)
            if (_enabled)
            {
                if (_maxDepth != 0 && _queue.Count >= _maxDepth)
                {
                    if (!_maxDepthReached)
                    {
                        _log.TraceEvent(TraceEventType.Error, 0, string.Format("Enqueue: Queue max depth of {0} reached.", _maxDepth));
                        _maxDepthReached = true;
                    }
                }
                else
                {
                    _queue.Enqueue(item);
                    if (_queue.Count > _deepestDepth)
                    {
                        _deepestDepth = _queue.Count;
                    }
                }
                // Signals even when the item was dropped; signals that arrive while the worker is
                // busy coalesce into one, which loses nothing because each wake drains the whole
                // queue.
                _wait.Set();
            }
            else
            {
                throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
            }
        }

        /// <summary>
        /// Waits for items to this queue, and processes them.
        /// </summary>
        private void Consume()
        {
            try
            {
                ThreadManager.Add();
                // The shutdown flag is checked only after a wake, and leaving through it skips the
                // cleanup below, which runs only when disposed.
                while (_enabled && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    _wait.WaitOne();
                    if (_enabled)
                    {
                        try
                        {
                            T nextItem;
                            while (_queue.TryDequeue(out nextItem))
                            {
                                _action.Invoke(nextItem);
                            }
                            // Reached only once the queue was found empty, so the next overflow
                            // logs again.
                            _maxDepthReached = false;
                        }
                        catch (Exception e)
                        {
                            _log.TraceEvent(TraceEventType.Error, 0, "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}",
                                _name, e);
                            _wait.Set();
                            // An exception abandons the rest of the drain. Remaining items run
                            // on the next pass, which the Set above signals.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                throw;
                        }
                    }
                }
                if (!_enabled)
                {
                    lock (_sync)
                    {
                        T nextItem;
                        while (_queue.TryDequeue(out nextItem))
                        {
                            // Items still queued at disposal are never passed to the action; those
                            // that implement IDisposable are disposed and the rest dropped.
                            IDisposable disposable = nextItem as IDisposable;
                            disposable?.Dispose();
                        }
                        // The worker, not Dispose, disposes the event, after Dispose has already
                        // signalled it.
                        _wait.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // An action exception rethrown above is logged here a second time before being
                // rethrown.
                _log.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", _name, e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }
    }
}
