/*
 * Single-thread work queue. The constructor starts a background thread running Consume, and
 * BatchBuildActivator enqueues actions, which that thread runs one at a time in FIFO order.
 * Dispose marks the collection complete, so the thread exits once the queued actions are drained.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public class IconToken : IDisposable
    {
        #region Member Variables

        private readonly BlockingCollection<Action> actions = new BlockingCollection<Action>(new ConcurrentQueue<Action>());
        private readonly string name;
        private readonly TraceSource trace;
        /// <summary>
        /// Cleared by Dispose so that the outer loop in Consume ends instead of re-entering the
        /// consuming enumeration.
        /// </summary>
        private bool running;

        #endregion

        #region Constructor

        public IconToken(string name, TraceSource trace, ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;
            this.trace = trace;
            running = true;
            Thread thread = new Thread(Consume) { IsBackground = true, Name = name, Priority = priority };
            thread.Start();
            ThreadManager.Add(thread);
        }

        #endregion

        #region Interface Methods

        public void Dispose()
        {
            running = false;
            actions.CompleteAdding();
                // ends the consuming thread by invalidating the GetConsumingEnumerable() call.
        }

        public void BatchBuildActivator(Action action)
        {
            // Throws InvalidOperationException once Dispose has called CompleteAdding.
            actions.Add(action);
        }

        #endregion

        #region Event Handling

        private void Consume()
        {
            ThreadManager.Add();
            // Restarts consumption after an action throws, so one failing action does not stop
            // later ones unless the exception is rethrown below.
            while (running && !ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    foreach (Action action in actions.GetConsumingEnumerable())
                    {
                        action();
                    }
                }
                catch (Exception ex1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "PcQueue Thread \"{0}\" got exception {1}", name, ex1);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Under default .NET policy, an unhandled exception on this thread ends
                        // the process.
                        throw;
                    }
                }
            }
        }

        #endregion
    }
}
