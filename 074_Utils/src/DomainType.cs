/*
 * Runs queued actions in order on one background thread that the constructor creates and starts.
 * AddOutline enqueues under the sync lock and sets the AutoResetEvent; Consume wakes, drains the
 * queue, then waits again. Dispose clears running and signals once, so the consumer leaves its
 * loop and disposes the event itself. The running flag and the event are shared by both threads,
 * and the lock keeps producers and Dispose from touching the event once it has been disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    #region PcQueue

    /// <summary>
    /// This class is a way to queue up an action which will be executed on a single separate thread.
    /// </summary>
    public sealed class DomainType : IDisposable
    {
        readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        readonly string name;
        /// <summary>
        /// Zero, the default, means unlimited; it is set through EnableDisk.
        /// </summary>
        int maxQueueSize;
        /// <summary>
        /// Stops the full-queue error from being traced on every rejected action until the queue
        /// has been drained again.
        /// </summary>
        bool maxDepthReported;
        readonly TraceSource traceSource;
        bool running;
        private readonly object sync = new object();

        /// <summary>
        /// Instantiates the PcQueue.
        /// </summary>
        /// <param name="userDataMap"></param>
        /// <param name="previousCategory"></param>
        /// <param name="nameCollection"></param>
        public DomainType(string userDataMap, TraceSource previousCategory, ThreadPriority nameCollection = ThreadPriority.Normal)
        {
            name = userDataMap;
            traceSource = previousCategory;
            running = true;

            Thread windowsThread = new Thread(Consume)
            {
                IsBackground = true,
                Name = userDataMap,
                Priority = nameCollection,
            };
            ThreadManager.Add(windowsThread);
            windowsThread.Start();
        }

        public void EnableDisk(int userDataMap)
        {
            maxQueueSize = userDataMap;
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (!running)
                {
                    return;
                }
                // Checked and cleared under the lock, so a second Dispose returns early and a
                // later AddOutline throws instead of setting a disposed event.
                running = false;
                signal.Set();
            }
        }

        public void AddOutline(Action userDataMap)
        {
            lock (sync)
            {
                if (!running)
                {
                    throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
                }

                // When full, the action is dropped without an exception. For example, with a limit
                // of 3 and 3 pending, a fourth call is discarded and traced once.
                if (maxQueueSize != 0 && actions.Count >= maxQueueSize)
                {
                    if (!maxDepthReported)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format("Enqueue: Queue max depth of {0} reached.", maxQueueSize));
                        maxDepthReported = true;
                    }
                }
                else
                {
                    actions.Enqueue(userDataMap);
                }

                // Set even when the action was dropped, which wakes the consumer to drain what is
                // already queued.
                signal.Set();
            }
        }

        private void Consume()
        {
            try
            {
                ThreadManager.Add();
                while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Wait until I am signalled.
                    signal.WaitOne();

                    // After Dispose the wakeup skips draining, so actions still queued are never
                    // run.
                    if (running)
                    {
                        try
                        {
                            Action action;
                            while (actions.TryDequeue(out action))
                            {
                                // An exception ends this drain. The remaining actions are run on
                                // the next pass, which the catch block signals.
                                action.Invoke();
                            }

                            // Reached only after a full drain with no exception, so a later
                            // overflow is reported again.
                            maxDepthReported = false;
                        }
                        catch (Exception obj)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "PcQueue: Consume thread \"{0}\" got exception in action: {1}",
                                name,
                                obj);
                            signal.Set();

                            if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                // The rethrow reaches the outer catch, which traces it a second
                                // time and ends the consumer thread.
                                throw;
                            }
                        }
                    }
                }

                // The event is disposed only when Dispose ended the loop, not when application
                // shutdown did.
                if (!running)
                {
                    lock (sync)
                    {
                        signal.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "PcQueue: Consume thread \"{0}\" got exception: {1}",
                    name,
                    e);

                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }

    #endregion
}
