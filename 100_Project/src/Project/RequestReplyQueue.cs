/*
 * Pairs a named worker queue for sending requests with a blocking collection of replies, so one
 * thread can block until a reply arrives. ReceiveRequestReply adds a reply, WaitForRequestReply
 * takes the oldest one, and CancelWait aborts a pending wait so that Take throws
 * OperationCanceledException. Lock, CurrentRequest, InSyncWithLoadedData and ProcessingRequest are
 * plain state for callers to coordinate, and this class does not read them itself.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    public class RequestReplyQueue : IDisposable
    {
        private readonly BlockingCollection<ClientWorkRequest> replies = new BlockingCollection<ClientWorkRequest>();
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RequestTxRx", SourceLevels.Warning, true, false);
        private bool disposed;
        private CancellationTokenSource waitCancellation;

        public RequestReplyQueue(string queueName, ThreadPriority priority)
        {
            Lock = new object();
            SendRequestQueue = new WorkerQueue(queueName, (TraceSource)traceSource, priority);
        }

        public object Lock { get; private set; }
        public ClientWorkRequest CurrentRequest { get; set; }
        public bool InSyncWithLoadedData { get; set; }
        public WorkerQueue SendRequestQueue { get; private set; }
        public bool ProcessingRequest { get; set; }

        public void ReceiveRequestReply(ClientWorkRequest reply)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ReceiveRequestReply called with reply for '{0}' in {1}", reply.Description, reply.ProxyClientTagName);
            replies.Add(reply);
        }

        public ClientWorkRequest WaitForRequestReply()
        {
            // A fresh token source for each wait lets CancelWait target only the wait in progress.
            // The field is cleared after Take returns but stays set if Take throws.
            waitCancellation = new CancellationTokenSource();
            var reply = replies.Take(waitCancellation.Token);
            waitCancellation = null;
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "WaitForRequestReply got {0} in {1}", reply.ToDebugString(), reply.ProxyClientTagName);
            return reply;
        }

        public void CancelWait()
        {
            // Exceptions from Cancel, including any thrown by registered callbacks, are traced at
            // Verbose rather than propagated.
            try
            {
                if (waitCancellation != null && !waitCancellation.IsCancellationRequested)
                    waitCancellation.Cancel();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "CancelWait threw {0}", ex);
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing once the worker queue and the reply collection are
            // disposed.
            if (disposed)
                return;
            SendRequestQueue.Dispose();
            replies.Dispose();
            disposed = true;
        }
    }
}
