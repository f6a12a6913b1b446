/*
 * Runs queued actions one at a time, in the order they were added, on a background thread that the
 * constructor starts and passes to ThreadManager.Add. UnregisterEditor adds work from any thread.
 * Dispose stops new work from being accepted, and the thread exits once the queue drains.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public class ReferenceConverterStubLoader : IDisposable
    {
        readonly string name;
        readonly TraceSource traceSource;
        bool running;

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>(new ConcurrentQueue<Action>());

        public ReferenceConverterStubLoader(string name, TraceSource traceSource, ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;
            this.traceSource = traceSource;
            running = true;

            Thread thread = new Thread(InsertPane)
            {
                IsBackground = true,
                Name = name,
                Priority = priority
            };
            thread.Start();

            ThreadManager.Add(thread);
        }

        private void InsertPane()
        {
            ThreadManager.Add();

            while (running && !LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks until an action arrives or adding is completed. After an exception
                    // the outer loop restarts the enumeration, so later actions still run. The
                    // running and shutdown checks are made only between enumerations, not while
                    // waiting.
                    foreach (Action action in queue.GetConsumingEnumerable())
                        action();
                }
                catch (Exception ex)
                {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "PcQueue Thread \"{0}\" got exception {1}", name, ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        public void Dispose()
        {
            running = false;
            // CompleteAdding lets the enumeration finish after the remaining actions run; later
            // calls to UnregisterEditor throw InvalidOperationException from BlockingCollection.
            queue.CompleteAdding();
        }

        public void UnregisterEditor(Action action)
        {
            queue.Add(action);
        }
    }
}
