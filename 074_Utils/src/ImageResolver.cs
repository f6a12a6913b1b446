using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /**
     * <summary>
     * A service that applies a processing action to new items, in batches,
     * at regular intervals.
     * 
     * If no new items have been added since the last action, the action is not taken.
     * </summary>
     */
    public class ImageResolver<T> : IDisposable
    {
        private readonly object _lock = new object();

        private string _name;
        private readonly TraceSource _trace;
        private Action<T[]> _action;
        private readonly int _sleepDuration;
        private readonly object _eventLock = new object();
        private readonly AutoResetEvent _event = new AutoResetEvent(false);
        private readonly string _processName = Process.GetCurrentProcess().ProcessName;
        private List<T> _items = new List<T>();

        public const int DefaultSleepDuration = 1000;

        private bool _running;

        /**
         * <summary>
         * The name of the service, used to identify the task owned by
         * this service as belonging to this service.
         * </summary>
         */
        public string Name { get { return _name; } set { _name = value; } }

        /**
         * <summary>
         * Constructor.
         * </summary>
         * 
         * <param name="name">
         * The name of this task.  It is used to tag and identify the batcher
         * task as belonging to this service.
         * </param>
         * 
         * <param name="trace">
         * The TraceSource used to trace execution/debugging information.
         * </param>
         * 
         * <param name="action">
         * A delegate that will be called and delivered all new items since
         * the last action.
         * </param>
         * 
         * <param name="sleepDuration">
         * How long the batcher task should sleep in between checking for new
         * calls to Add.
         * 
         * Defaults to DefaultSleepDuration.
         * </param>
         */
        public ImageResolver(string name, TraceSource trace,
            Action<T[]> action, int sleepDuration = DefaultSleepDuration)
        {
            _name = name;
            _trace = trace;
            _action = action;
            _sleepDuration = sleepDuration;
        }
        /**
         * <summary>
         * Add an item to be passed to the batcher's action.
         * 
         * Queues up a task to call that action.
         * </summary>
         * 
         * <param name="item">
         * The item to be processed.
         * </param>
         * 
         * <returns>
         * The number of items awaiting processing.
         * </returns>
         */
        public int Add(T item)
        {
            // The returned count is taken inside the lock; it may already be stale when the caller
            // sees it.
            int numItems;

            lock (_lock)
            {
                // After Dispose the list is null; adding returns 0 and does not start a task.
                if (_items == null)
                {
                    // cannot add here; the batcher has been disposed
                    return 0;
                }
                _items.Add(item);
                numItems = _items.Count;
            }

            SetEvent();

            return numItems;
        }

        /**
         * <summary>
         * Forces the batcher to execute its action for any new items.
         * </summary>
         */
        public void SetEvent()
        {
            if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} {1}: batcher setting flag", _processName, Stopwatch.GetTimestamp());
            }

            // while this lock is held, the continuation of the batcher task
            // cannot decide whether to stop or restart, so a flag set here
            // is never missed by a task that is about to stop
            lock (_eventLock)
            {
                _event.Set();

                // if the batcher task is not running, i.e., it finished
                // after the last batch was processed, we must start it
                // to process the new items
                if (!_running)
                {
                    Start();
                }
            }
        }

        private void Start()
        {
            if (_trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                _trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} {1}: starting batcher task", _processName, Stopwatch.GetTimestamp());
            }

            // Set before the task is queued and only under _eventLock, so SetEvent cannot start a
            // second concurrent task.
            _running = true;

            Task.Factory.StartNew(TaskAction, TaskCreationOptions.LongRunning)
                .ContinueWith(TaskContinuationAction);
        }

        private void TaskAction()
        {
            try
            {
                ActivityHelper.ReducePane(Name + " Batcher");

                if (_trace.Switch.ShouldTrace(TraceEventType.Start))
                {
                    _trace.TraceEvent(TraceEventType.Start, 0,
                        "{0} {1}: batcher task started", _processName, Stopwatch.GetTimestamp());
                }
                // Each pass sleeps the full interval and sleeps again while the flag was set
                // meanwhile, so the batch runs only after a quiet period of one interval with no
                // Add or SetEvent; a steady stream of adds keeps postponing it.
                do
                {
                    Thread.Sleep(_sleepDuration);
                } while (_event.WaitOne(0));

                T[] items = null;

                // Snapshot and clear under the same lock as Add, so each item is delivered exactly
                // once; a null list means the batcher was disposed and nothing is delivered.
                lock (_lock)
                {
                    if (_items != null)
                    {
                        items = _items.ToArray();
                        _items.Clear();
                    }
                }

                if (items != null && items.Length > 0)
                {
                    // Read into a local once because Dispose may null _action concurrently.
                    Action<T[]> callback = _action;
                    if (callback != null)
                    {
                        callback(items);
                    }
                }

                if (_trace.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    _trace.TraceEvent(TraceEventType.Stop, 0,
                        "{0} {1}: batcher task finished", _processName, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                ActivityHelper.ViewEmulator();
            }
        }

        private void TaskContinuationAction(Task task)
        {
            try
            {
                ActivityHelper.ReducePane("Batcher.TaskContinuationAction");

                _trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} {1}: update task finished", _processName, Stopwatch.GetTimestamp());

                // Held while deciding to restart or stop, matching the lock in SetEvent; without
                // it a flag set between the check and clearing _running would leave items queued
                // with no task to process them.
                lock (_eventLock)
                {
                    // Consumes the flag; items added after the snapshot in TaskAction set it
                    // again, so they get a fresh task instead of waiting for the next Add.
                    if (_event.WaitOne(0))
                    {
                        if (_trace.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _trace.TraceEvent(TraceEventType.Information, 0,
                                "{0} {1}: data added since batcher task finished, so restarting task",
                                _processName, Stopwatch.GetTimestamp());
                        }
                        Start();
                    }
                    else
                    {
                        if (_trace.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            _trace.TraceEvent(TraceEventType.Information, 0,
                                "{0} {1}: all done", _processName, Stopwatch.GetTimestamp());
                        }
                        _running = false;
                    }
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
                ActivityHelper.ViewEmulator();
            }
        }

        ~ImageResolver()
        {
            Dispose(false);
        }

        /**
         * <summary>
         * Dispose of the batcher. 
         * 
         * Discards the pending items and the action.
         * </summary>
         */
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /**
         * <summary>
         * Discard the pending items and release the action.
         * 
         * Does so only if <paramref name="disposing"/> is true,
         * indicating that the object is actually being disposed, not finalized by the GC.
         * </summary>
         */
        private void Dispose(bool disposing)
        {
            // On finalization nothing is touched, since the lock objects and list may already be
            // finalized.
            if (!disposing)
            {
                return;
            }

            lock (_lock)
            {
                if (_items != null)
                {
                    _items.Clear();
                    _items = null;
                }
            }

            // A batch already snapshotted may still run with the action read before this line.
            _action = null;
        }
    }
}
