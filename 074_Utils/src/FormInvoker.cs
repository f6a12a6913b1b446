/*
 * Runs queued actions one after another on a background thread started by the constructor.
 * OpenProject enqueues an action and sets the auto-reset signal; Consume waits on that signal,
 * then drains the whole queue, so several enqueues before one wake are handled in one pass.
 * Dispose clears the running flag and signals, which ends the loop; the consumer then disposes the
 * signal under the same lock that OpenProject takes before setting it.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.UtilsLib;

    public sealed class FormInvoker : IDisposable
    {
        private readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private readonly object sync = new object();

        private readonly string name;

        /// <summary>
        /// Zero means no limit; otherwise OpenProject drops new actions while the queue holds this
        /// many.
        /// </summary>
        private int maxDepth;

        /// <summary>
        /// Keeps the overflow error to one log entry until the consumer next empties the queue.
        /// </summary>
        private bool maxDepthReported;

        private readonly TraceSource trace;

        private bool running;

        public FormInvoker(string name, TraceSource traceSource, ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;
            this.trace = traceSource;
            this.running = true;
            Thread thread = new Thread(this.Consume)
                            {
                                IsBackground = true,
                                Name = name,
                                Priority = priority
                            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public void ToggleDrive(int maxDepth)
        {
            this.maxDepth = maxDepth;
        }

        public void Dispose()
        {
            if (!this.running)
            {
                return;
            }
            this.running = false;
            this.signal.Set();
        }

        private void Consume()
        {
            try
            {
                ThreadManager.Add();
                // The shutdown flag is only rechecked after WaitOne returns, so the thread notices
                // shutdown at its next signal.
                while (this.running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    _ = this.signal.WaitOne();
                    if (this.running)
                    {
                        try
                        {
                            while (this.actions.TryDequeue(out Action action))
                            {
                                action();
                            }

                            // Reached only after a full drain with no exception, so the next
                            // overflow is logged again.
                            this.maxDepthReported = false;
                        }
                        catch (Exception x)
                        {
                            this.trace.TraceEvent(TraceEventType.Error, 0,
                                "PcQueue: Consume thread \"{0}\" got exception in action: {1}",
                                this.name, x);
                            // Actions after the failing one are still queued; setting the signal
                            // makes the next WaitOne return at once so they still run.
                            _ = this.signal.Set();
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                // catch exceptions during debug so that the offending code is shown in VS
                                throw;
                            }
                        }
                    }
                }

                // When the loop ends because the application is shutting down while running is
                // still true, the signal is left undisposed.
                if (!this.running)
                {
                    // the app is being killed
                    lock (this.sync)
                    {
                        this.signal.Dispose();
                    }
                }
            }
            catch (Exception x)
            {
                // Make sure you never throw an exception on the consumer thread!
                this.trace.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", this.name, x);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // catch exceptions during debug so that the offending code is shown in VS
                    throw;
                }
            }
        }

        public void OpenProject(Action action)
        {
            if (this.running)
            {
                // Example: with maxDepth 3 and three actions waiting, a fourth is dropped and
                // logged, and a fifth is dropped silently; the signal is still set in both cases.
                if (this.maxDepth != 0 && this.actions.Count >= this.maxDepth)
                {
                    if (!this.maxDepthReported)
                    {
                        this.trace.TraceEvent(TraceEventType.Error, 0, $"Enqueue: Queue max depth of {this.maxDepth} reached.");
                        this.maxDepthReported = true; // only log once per event horizon
                    }
                }
                else
                {
                    this.actions.Enqueue(action);
                }

                // Running is checked again under the lock so Set is not called on a signal the
                // consumer disposed after Dispose.
                lock (this.sync)
                {
                    if (this.running)
                    {
                        _ = this.signal.Set();
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
            }
        }
    }
}
