using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;

    using Util = PRIRORA.UtilsLib.ProcessUtil;

    /// <summary>
    ///   Queues items from multiple producers and processes them in order on a single consumer thread.
    ///   Supports an upper limit on the queue depth.
    ///   This class is thread-safe
    /// </summary>
    /// <typeparam name = "T0">type of items to process.</typeparam>
    public sealed class DirectoryOptions<T0> : IDisposable
    {
        private readonly string threadName;

        private readonly ConcurrentQueue<T0> queue = new ConcurrentQueue<T0>();

        // Thread safe way to notify other thread each time an item is added to queue
        private readonly AutoResetEvent itemAdded = new AutoResetEvent(false);

        private readonly TraceSource traceSource;

        private readonly Action<T0> action;

        /// <summary>
        /// Zero means no limit; read without locking by producers.
        /// </summary>
        private int maxDepth;
        private bool maxDepthReported;
        private bool running; //make sure we don't attempt a write after dispose is called
        private readonly object sync = new object();
        public DirectoryOptions(string name, TraceSource traceSource, Action<T0> action, ThreadPriority priority = ThreadPriority.Normal)
        {
            threadName = name;
            this.traceSource = traceSource;
            this.action = action;
            running = true;

            var threadStart = new ThreadStart(Consume);

            // Create the consuming thread
            var holder = new Thread(threadStart)
                             {
                                 IsBackground = true,
                                 Name = name,
                                 Priority = priority
                             };

            // Called with the thread before it starts; its effect is defined elsewhere.
            ThreadManager.Add(holder);

            // Start the processing thread
            holder.Start();
        }

        /// <summary>
        ///   Sets the maximum queue depth; 0 means unlimited.
        /// </summary>
        public void AddOutline(int depth)
        {
            maxDepth = depth;
        }

        // Cleanup

        /// <summary>
        /// Shuts down the queue; items still queued are disposed by the consuming thread.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (!running)
                {
                    return;
                }
                running = false;
                // Signal the consuming thread to quit
                itemAdded.Set();
            }
        }

        /// <summary>
        ///   Add an item to the queue.
        /// </summary>
        /// <param name = "item">Item to enqueue.</param>
        public void AddDockingPane(T0 item)
        {
            lock (sync)
            {
                if (!running)
                {
                    throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
                }

                // At the limit the item is silently dropped and only the first drop is logged until
                // the consumer next drains the queue.
                if (maxDepth != 0 && queue.Count >= maxDepth)
                {
                    if (!maxDepthReported)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Enqueue: Queue max depth of {0} reached.", maxDepth));
                        maxDepthReported = true;
                    }
                }
                else
                {
                    queue.Enqueue(item);
                }
                // Signalled even when the item was dropped, so the consumer wakes.
                itemAdded.Set();
            }
        }

        /// <summary>
        ///   ThreadStartmethod handler.
        /// </summary>
        private void Consume()
        {
            try
            {
                ThreadManager.Add();

                // This will loop until we're signaled to shutdown
                while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Wait for something to be added to the queue
                    itemAdded.WaitOne();

                    // Bail if we've been signaled to shutdown
                    if (!running)
                    {
                        // Continue rather than break so the loop condition ends it and the drain
                        // below runs.
                        continue;
                    }

                    try
                    {
                        T0 item;
                        while (queue.TryDequeue(out item))
                        {
                            action(item);
                        }
                        // Re-arms the depth-limit log only after a full drain.
                        maxDepthReported = false;
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}", threadName, ex);
                        itemAdded.Set();
                        // When Util.UnhandledExceptionsTerminateProcess is set the exception escapes and ends the consumer
                        // thread; otherwise the loop keeps going.
                        if (Util.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                }

                // Shutting down
                // Just drain the queue
                if (!running)
                {
                    lock (sync)
                    {
                        T0 item;
                        while (queue.TryDequeue(out item))
                        {
                            // Queued items are not processed after Dispose; only IDisposable items get
                            // cleanup.
                            var d = item as IDisposable;
                            if (d != null)
                            {
                                d.Dispose();
                            }
                        }

                        // Release resources
                        itemAdded.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", threadName, ex);
                if (Util.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
}
