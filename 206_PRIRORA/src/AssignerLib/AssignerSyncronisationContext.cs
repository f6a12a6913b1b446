using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Runs every Post and Send on the thread of one PcDataQueue, in queue order, and logs items
    /// that wait or run too long.
    /// </summary>
    public sealed class AssignerSyncronisationContext : SynchronizationContext, IDisposable
    {
        enum WorkItemKind
        {
            Post,
            Send
        }

        sealed class WorkItem : IDisposable
        {
            private bool m_IsDisposed = false;
            private readonly object m_state;
            private readonly WorkItemKind m_Kind;
            private readonly SendOrPostCallback m_d;
            private readonly ManualResetEvent m_Done;
            private readonly long m_CreationTimestamp;

            internal WorkItem(SendOrPostCallback d, object state, WorkItemKind kind)
            {
                m_d = d;
                m_state = state;
                m_Kind = kind;
                if (m_Kind == WorkItemKind.Send)
                {
                    m_Done = new ManualResetEvent(false);
                }
                m_CreationTimestamp = Stopwatch.GetTimestamp();
            }

            public void Execute()
            {
                // Milliseconds after the last start-up activity before slow-item logging begins,
                // so queue delays during start-up are not reported.
                const float acceptableElapsedWaitTime = 80000.0f;

                // Deal with startup messages
                bool doLogging = false;
                // While the application is starting, the timestamp keeps moving forward, which
                // postpones logging until 80 s after start-up ends.
                if (LifetimeManagement.ApplicationIsInitialising)
                {
                    s_LastStartQueueCompletion = Stopwatch.GetTimestamp();
                }
                else if ((Stopwatch.GetTimestamp() - s_LastStartQueueCompletion)
                        .TimestampTicksToMilliseconds() > acceptableElapsedWaitTime)
                {
                    doLogging = true;
                }

                // Deal with intentional waits for executor results
                if (doLogging)
                {
                    // Queue wait over 100 ms is reported as an error message in development mode;
                    // 40 to 100 ms gives an ordinary debug message.
                    if ((Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds() > 100.0f)
                    {
                        s_TraceAlert.TraceEvent(TraceEventType.Warning, 0,
                                                "{0} executes after {1}ms", Thread.CurrentThread.Name,
                                                (Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds());
                        if (ProcessUtil.IsInDevelopmentMode)
                        {
                            Assigner.TheAssigner.TestCommand(
                                new DebugErrorMsgEventArgs(
                                    ProcessUtil.ExecutableName + "'s " + Thread.CurrentThread.Name + " executes after" + 
                                    string.Format(" {0}ms", (Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds()),
                                MsgAssignerArgs.StatusMessageDuration.Default));
                        }
                    }
                    else if ((Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds() > 40.0f)
                    {
                        s_TraceAlert.TraceEvent(TraceEventType.Warning, 0,
                                                "{0} executes after {1}ms", Thread.CurrentThread.Name,
                                                (Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds());
                        if (ProcessUtil.IsInDevelopmentMode)
                        {
                            Assigner.TheAssigner.TestCommand(
                                new DebugMsgEventArgs(
                                    ProcessUtil.ExecutableName + "'s " + Thread.CurrentThread.Name + " executes after" +
                                    string.Format(" {0}ms", (Stopwatch.GetTimestamp() - m_CreationTimestamp).TimestampTicksToMilliseconds()),
                                MsgAssignerArgs.StatusMessageDuration.Default));
                        }
                    }
                }

                // Work
                long tickCount = Stopwatch.GetTimestamp();
                // The completion event is set whether the delegate returns or throws, so the Send
                // caller is always released.
                if (m_Kind == WorkItemKind.Send)
                {
                    try
                    {
                        m_d(m_state);
                    }
                    finally
                    {
                        m_Done.Set();
                    }
                }
                else
                {
                    m_d(m_state);
                }
                long workEnd = Stopwatch.GetTimestamp();
                // Only the delegate's own run time is measured here, against a limit of 20 ms.
                if (doLogging && (workEnd - tickCount).TimestampTicksToMilliseconds() > 20.0f)
                {
                    s_TraceAlert.TraceEvent(TraceEventType.Warning, 0,
                                            "{0} took {1}ms to execute work.", Thread.CurrentThread.Name,
                                            (workEnd - tickCount).TimestampTicksToMilliseconds());
                    if (ProcessUtil.IsInDevelopmentMode)
                    {
                        Assigner.TheAssigner.TestCommand(
                            new DebugMsgEventArgs(
                                ProcessUtil.ExecutableName + "'s " + Thread.CurrentThread.Name + " took " +
                                string.Format("{0}ms to execute work.", (workEnd - tickCount).TimestampTicksToMilliseconds()),
                            MsgAssignerArgs.StatusMessageDuration.Default));
                    }
                }
            }

            public void WaitForCompletion()
            {
                // Only valid for Send items; m_Done is null for Post items.
                m_Done.WaitOne();
            }

            private void Dispose(bool disposing)
            {
                if (!m_IsDisposed)
                {
                    if (disposing)
                    {
                        m_Done?.Dispose();
                    }
                }
                m_IsDisposed = true;
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }

        private bool m_IsDisposed = false;
        private readonly PcDataQueue<WorkItem> m_TheExecutor;
        private readonly string m_SyncContextName;
        private readonly string m_PostName;
        private readonly string m_SendName;
        /// <summary>
        /// Static, so every instance shares the same start-up reference time; creating any context
        /// resets it.
        /// </summary>
        private static long s_LastStartQueueCompletion;
        private static readonly SeverityTraceSource s_TraceAlert =
            new SeverityTraceSource("AssignerSyncContext");
        private const int s_AlertThreshold = 80000;

        /// <summary>
        /// Create an AssignerSyncronisationContext with a name
        /// </summary>
        /// <param name="name">A name uded during debugging and possibly thread naming</param>
        public AssignerSyncronisationContext(string name)
        {
            // Restarts the 80 s quiet period for every context sharing this timestamp.
            s_LastStartQueueCompletion = Stopwatch.GetTimestamp();
            m_SyncContextName = name;
            m_PostName = "POST for " + m_SyncContextName;
            m_SendName = "SEND for " + m_SyncContextName;
            m_TheExecutor = new PcDataQueue<WorkItem>(name, s_TraceAlert,
                                                                 ExecuteItem, 
                                                                 ThreadPriority.AboveNormal);
        }

        private void ExecuteItem(WorkItem item)
        {
            try
            {
                item.Execute();
            }
            catch (Exception e)
            {
                s_TraceAlert.TraceEvent(TraceEventType.Error, 0,
                                        "Error handling item in {0} SyncronizationContext was {1}", m_SyncContextName, e);
                // The rethrow comes from the executor's callback, so the outcome depends on how
                // PcDataQueue handles exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Process a request for the receiver to make a synchronous call to a delegate.
        /// </summary>
        /// <param name="d">The delegate to invoke.</param>
        /// <param name="state">An object state value that will be passed to the delegate when it is invoked. In the case of this override, state information is not required and can be null or Nothing.</param>
        /// <remarks>This overload assumes that the caller does not want additional threading modifications.  State should be synchronised with a passed mutex if there are no queing guarantees.</remarks>
        public override void Send(SendOrPostCallback d, object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(m_SendName);

                using (WorkItem current = new WorkItem(d, state, WorkItemKind.Send))
                {
                    // Calling Send from the executor thread itself deadlocks, because the item waits
                    // behind the item that is currently running.
                    m_TheExecutor.Enqueue(current);

                    // Wait for the work to complete
                    current.WaitForCompletion();
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Process a request for the receiver to make an asynchronous call to a delegate.
        /// </summary>
        /// <param name="d">The delegate to call.</param>
        /// <param name="state">An object state value that will be passed to the delegate when it is invoked. In the case of this override, state information is not required and can be null or Nothing.</param>
        /// <remarks>This overload assumes that the caller does not want additional threading modifications.  State should be synchronised with a passed mutex if there are no queing guarantees.</remarks>
        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(m_PostName);

                // Returns once the item is queued; exceptions from the delegate go to ExecuteItem,
                // not to the caller.
                WorkItem current = new WorkItem(d, state, WorkItemKind.Post);

                m_TheExecutor.Enqueue(current);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Dispose()
        {
            if (m_IsDisposed == false)
            {
                // Later Dispose calls are ignored, so the queue is disposed only once.
                m_TheExecutor.Dispose();
            }
            m_IsDisposed = true;
        }
    }
}
