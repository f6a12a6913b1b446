/*
 * Runs queued actions one at a time, in order, on a single background thread. The constructor
 * starts that thread and registers it with ThreadManager. OrderStore can then be called from any
 * thread to enqueue work, and Dispose ends intake so the thread drains what is left and exits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    [UsedImplicitly]
    public class PageSettings : IDisposable
    {
        [CanBeNull] readonly string name;
        [CanBeNull] readonly TraceSource traceSource;
        bool running;
        /// <summary>
        /// The ConcurrentQueue backing gives first-in, first-out order.
        /// </summary>
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>(new ConcurrentQueue<Action>());

        public PageSettings(string name, TraceSource traceSource, ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;
            this.traceSource = traceSource;
            this.running = true;
            var thread = new Thread(this.ProcessQueue) { IsBackground = true, Name = name, Priority = priority };
            thread.Start();
            ThreadManager.Add(thread);
        }

        public void Dispose()
        {
            running = false;
            // CompleteAdding lets the consuming loop finish after the queued actions run; any
            // OrderStore call after this throws.
            this.queue.CompleteAdding();
        }

        public void OrderStore(Action action)
        {
            this.queue.Add(action);
        }

        void ProcessQueue()
        {
            ThreadManager.Add();
            // After an action throws, the consumer resumes with the remaining queue. When
            // ProcessUtil.UnhandledExceptionsTerminateProcess is set, the exception ends the thread instead.
            while (running && !LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks while the queue is empty and returns only once adding is complete and
                    // the queue is drained, so the loop flags are checked only at that point or
                    // after an exception.
                    foreach (var action in this.queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                }
                catch (Exception e)
                {
                    this.traceSource?.TraceEvent(TraceEventType.Error, 0, "PcQueue Thread \"{0}\" got exception {1}", this.name,
                        e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
