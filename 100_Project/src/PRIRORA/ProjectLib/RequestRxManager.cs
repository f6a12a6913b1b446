/*
 * Passes client work-request replies from a receiving thread to a waiting thread through a
 * blocking queue. ReceiveRequestReply drops at most one queued reply before adding the new one, so
 * an older reply not yet taken is replaced. WaitForRequestReply blocks until a reply arrives or
 * until CancelWait cancels the token made for that wait.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    public class RequestRxManager : IDisposable
    {
        private readonly BlockingCollection<ClientWorkRequest> rxRequestQueue = new BlockingCollection<ClientWorkRequest>();

        public RequestRxManager() { }


        private static readonly SeverityTraceSource TAG = new SeverityTraceSource("RequestRxManager", SourceLevels.Warning);

        public void ReceiveRequestReply(ClientWorkRequest reply)
        {
            ClientWorkRequest temp;
            // Discards an unread earlier reply, if there is one; TryTake returns at once when the
            // queue is empty.
            rxRequestQueue.TryTake(out temp);

            TAG.TraceEvent(TraceEventType.Information, 0, 
                string.Format("ReceiveRequestReply called with reply for '{0}' in {1} {2}", 
                reply.Description, reply.ProxyClientTagName, reply.RequestId));

            rxRequestQueue.Add(reply);
        }

        private bool disposed;

        private CancellationTokenSource waitTokenSource;

        public ClientWorkRequest WaitForRequestReply()
        {
            // we need a new token every time the wait can be cancelled...
            using (waitTokenSource = new CancellationTokenSource())
            {
                // Take throws OperationCanceledException when CancelWait cancels this token, and
                // the using block then disposes the token.
                var reply = rxRequestQueue.Take(waitTokenSource.Token);
                TAG.TraceEvent(TraceEventType.Information, 0, 
                    string.Format("WaitForRequestReply got {0} in {1}", reply.ToDebugString(), reply.ProxyClientTagName));

                return reply;
            }
        }

        public void CancelWait()
        {
            try
            {
                // The field is copied once so the token cannot change between the null check and
                // Cancel; the catch covers a token already disposed by a finished wait.
                var cts = waitTokenSource;
                if (cts != null && !cts.IsCancellationRequested)
                {
                    cts.Cancel();
                }
            }
            catch (Exception e)
            {
                TAG.TraceEvent(TraceEventType.Information, 0, string.Format("CancelWait threw {0}", e));
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            rxRequestQueue.Dispose();
            waitTokenSource?.Dispose();
            disposed = true;
        }
    }
}
