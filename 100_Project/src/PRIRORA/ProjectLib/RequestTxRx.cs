/*
 * Carries a single outstanding request from the Audio Server to an App and hands the App's reply
 * back to the waiting thread. Requests go out through the PcActionQueue built in the constructor.
 * Replies arrive on another thread through ReceiveRequestReply and sit in a blocking collection
 * until WaitForRequestReply takes one. CancelWait releases a blocked waiter through the token made
 * for that wait. Lock, CurrentRequest and the flag properties are shared state that callers set
 * and read around each exchange.
 */
namespace PRIRORA.ProjectLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;
    using Severity;
    using UtilsLib;

    /// <summary>
    /// Handles exchanges of requests between the App and main Audio Server.
    /// This allows the Audio Server to request info from the App.
    /// 
    /// The Lock and CurrentRequest are here to ensure that we only send one request at a time.
    /// The App is async so a lock is only held until the App is sent the question. The App may
    /// take some time to reply.
    /// </summary>
    public class RequestTxRx : IDisposable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RequestTxRx", SourceLevels.Warning);

        /// <summary>
        /// In normal use this holds at most one pending reply, because ReceiveRequestReply drops
        /// any unread reply before adding the new one.
        /// </summary>
        private readonly BlockingCollection<ClientWorkRequest> replies = new BlockingCollection<ClientWorkRequest>();

        private bool disposed;

        /// <summary>
        /// Set only for the duration of a WaitForRequestReply call, so CancelWait has something to
        /// cancel only while a thread is blocked there.
        /// </summary>
        private CancellationTokenSource waitCancellation;

        public RequestTxRx(string queueName, ThreadPriority qThreadPriority)
        {
            Lock = new object();
            SendRequestQueue = new PcActionQueue(queueName, trace, qThreadPriority);
        }

        public object Lock
        {
            get { return lockObject; }
            private set { lockObject = value; }
        }

        public ClientWorkRequest CurrentRequest
        {
            get { return currentRequest; }
            set { currentRequest = value; }
        }

        public bool InSyncWithLoadedData
        {
            get { return inSyncWithLoadedData; }
            set { inSyncWithLoadedData = value; }
        }

        public bool IsDisabled
        {
            get { return isDisabled; }
            set { isDisabled = value; }
        }

        public PcActionQueue SendRequestQueue
        {
            get { return sendRequestQueue; }
            private set { sendRequestQueue = value; }
        }

        public bool ProcessingRequest
        {
            get { return processingRequest; }
            set { processingRequest = value; }
        }

        private object lockObject;
        private ClientWorkRequest currentRequest;
        private bool inSyncWithLoadedData;
        private bool isDisabled;
        private PcActionQueue sendRequestQueue;
        private bool processingRequest;

        public void ReceiveRequestReply(ClientWorkRequest reply)
        {
            // Discards a reply that no waiter took, so a late answer to an earlier request is not
            // returned for the next one.
            replies.TryTake(out _);

            trace.TraceEvent(
                TraceEventType.Information, 0, "ReceiveRequestReply called with reply for '{0}' in {1}", reply.Description, reply.ProxyClientTagName);

            replies.Add(reply);
        }

        public ClientWorkRequest WaitForRequestReply()
        {
            waitCancellation = new CancellationTokenSource();
            // Blocks until a reply is added; if CancelWait fires the token, Take throws
            // OperationCanceledException to the caller instead of returning.
            ClientWorkRequest reply = replies.Take(waitCancellation.Token);
            waitCancellation = null;
            trace.TraceEvent(
                TraceEventType.Information, 0, "WaitForRequestReply got {0} in {1}", reply.ToDebugString(), reply.ProxyClientTagName);
            return reply;
        }

        public void CancelWait()
        {
            try
            {
                if (waitCancellation != null)
                {
                    if (!waitCancellation.IsCancellationRequested)
                    {
                        waitCancellation.Cancel();
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CancelWait threw {0}", e);
            }
        }

        public void Dispose()
        {
            // Repeated calls return here, so the queue and the reply collection are disposed once.
            if (disposed)
            {
                return;
            }

            SendRequestQueue.Dispose();

            replies.Dispose();

            disposed = true;
        }
    }
}
