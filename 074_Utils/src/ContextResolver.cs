/*
 * Runs a single background consumer thread that applies the supplied action to each queued item,
 * in the order items were queued. Callers add items through BuildAddin under a lock and then
 * signal an auto-reset event, which wakes the consumer. The consumer drains everything queued on
 * each wake. An optional depth cap drops new items once the queue is full and traces one error per
 * overflow episode. Dispose clears the running flag and signals the event. The consumer then
 * leaves its loop, disposes any leftover items that are IDisposable, and disposes the event.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public sealed class ContextResolver<T> : IDisposable
    {
        private readonly string _name;
        /// <summary>
        /// Zero means no cap. With a cap of 100 and 100 items waiting, the 101st item is dropped
        /// rather than queued.
        /// </summary>
        private int _maxDepth;
        /// <summary>
        /// Set on the first dropped item so that only one error is traced. The consumer clears it
        /// after a drain that finishes without an exception.
        /// </summary>
        private bool _overflowReported;
        private readonly TraceSource _trace;
        private readonly Action<T> _action;
        private bool _running;
        private readonly object _sync = new object();
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);

        public ContextResolver(string name, TraceSource trace, Action<T> action, ThreadPriority priority = ThreadPriority.Normal)
        {
            _name = name;
            _trace = trace;
            _action = action;
            _running = true;
            // The consumer thread starts inside the constructor, so items can be processed as soon
            // as the object exists.
            var e = new Thread(Consume) { IsBackground = true, Name = name, Priority = priority };
            ThreadManager.Add(e);
            e.Start();
        }

        /// <summary>
        /// Takes effect on the next BuildAddin call. Passing 0 removes the cap.
        /// </summary>
        public void ReduceBuilder(int maxDepth) { _maxDepth = maxDepth; }

        public void Dispose()
        {
            lock (_sync)
            {
                if (!_running) return;
                _running = false;
                // Wakes the consumer from WaitOne so it sees the cleared flag and leaves its loop.
                _signal.Set();
            }
        }

        public void BuildAddin(T item)
        {
            lock (_sync)
            {
                if (!_running) throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");

                // Compares against the queue length at this moment, which the consumer may be
                // shrinking concurrently.
                if (_maxDepth != 0 && _queue.Count >= _maxDepth)
                {
                    if (!_overflowReported)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, string.Format("Enqueue: Queue max depth of {0} reached.", _maxDepth));
                        _overflowReported = true;
                    }
                }
                else
                {
                    _queue.Enqueue(item);
                }
                // Signals even when the item was dropped, so the consumer keeps draining toward
                // room under the cap.
                _signal.Set();
            }
        }

        private void Consume()
        {
            try
            {
                ThreadManager.Add();
                while (_running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // An auto-reset event can merge several Set calls into one wake-up. Draining
                    // the whole queue below means merged signals lose no items.
                    _signal.WaitOne();
                    // The wake-up from Dispose skips the action; the loop condition then ends the
                    // loop.
                    if (!_running) continue;
                    try
                    {
                        while (_queue.TryDequeue(out var e)) _action(e);
                        _overflowReported = false;
                    }
                    catch (Exception x)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}", _name, x);
                        // Signals again so the items queued after the failing one are processed on
                        // the next pass instead of waiting for a new enqueue.
                        _signal.Set();
                        if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                    }
                }

                // Leftover items are disposed only after Dispose, not when the loop ended because
                // the application is shutting down. Taking the lock orders this after any
                // BuildAddin already in progress.
                if (!_running)
                {
                    lock (_sync)
                    {
                        while (_queue.TryDequeue(out var p)) (p as IDisposable)?.Dispose();
                        _signal.Dispose();
                    }
                }
            }
            catch (Exception x)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", _name, x);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
        }
    }
}
