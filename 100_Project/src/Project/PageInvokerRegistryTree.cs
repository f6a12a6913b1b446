/*
 * Pairs an unbounded thread-safe reply queue with state that callers share. SplitStore adds a
 * reply, and DisconnectDialog blocks until one arrives, taking replies in arrival order. SortForm
 * cancels that wait, and Take then throws OperationCanceledException to the waiting caller. The
 * lock object, current request and flags are only stored here, for callers to coordinate on.
 * Dispose releases the send queue and the reply queue once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.Collections.Concurrent;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Holds a synchronized queue of request replies.
    /// 
    /// <c>SplitStore</c> posts a reply to the queue, <c>DisconnectDialog</c> waits for and takes the oldest one,
    /// and <c>SortForm</c> cancels a pending wait.
    /// </summary>
    public class PageInvokerRegistryTree : IDisposable
    {
        /// <summary>
        /// With no collection given, BlockingCollection uses a ConcurrentQueue, so replies are
        /// taken first in, first out and adding never blocks.
        /// </summary>
        private readonly BlockingCollection<ClientWorkRequest> replies = new BlockingCollection<ClientWorkRequest>();
        private bool disposed;
        /// <summary>
        /// Non-null only from the start of a DisconnectDialog call until a reply is taken, so
        /// SortForm has an effect only during a pending wait.
        /// </summary>
        private CancellationTokenSource waitCancellation;

        /// <summary>
        /// Not locked by any member here; it is exposed through Lock for callers to synchronize on.
        /// </summary>
        private object lockObject;
        private ClientWorkRequest currentRequest;
        private bool inSyncWithLoadedData;
        private ReferenceConverterStubLoader sendRequestQueue;
        private bool processingRequest;

        public PageInvokerRegistryTree(string name, ThreadPriority priority) {
            Lock = new object();
            // The static trace source is initialized before this constructor body runs, so it can
            // be handed to the loader.
            SendRequestQueue = new ReferenceConverterStubLoader(name, trace, priority);
        }

        public object Lock {
            get {
                return lockObject;
            }
            private set {
                lockObject = value;
            }
        }
        public ClientWorkRequest CurrentRequest {
            get {
                return currentRequest;
            }
            set {
                currentRequest = value;
            }
        }
        public bool InSyncWithLoadedData {
            get {
                return inSyncWithLoadedData;
            }
            set {
                inSyncWithLoadedData = value;
            }
        }
        public ReferenceConverterStubLoader SendRequestQueue {
            get {
                return sendRequestQueue;
            }
            private set {
                sendRequestQueue = value;
            }
        }
        public bool ProcessingRequest {
            get {
                return processingRequest;
            }
            set {
                processingRequest = value;
            }
        }

        public void SplitStore(ClientWorkRequest reply) {          
            trace.TraceEvent(TraceEventType.Verbose, 0, "ReceiveRequestReply called with reply for '{0}' in {1}", reply.Description, reply.ProxyClientTagName);
            // After Dispose this Add throws ObjectDisposedException.
            replies.Add(reply);
        }
        public ClientWorkRequest DisconnectDialog() {
            // A new source per wait means an earlier cancellation cannot cut short the next wait.
            this.waitCancellation = new CancellationTokenSource();
            // If SortForm cancels, OperationCanceledException escapes here and the next line is
            // skipped. The field then keeps the cancelled source until the next DisconnectDialog
            // call replaces it.
            ClientWorkRequest result = replies.Take(this.waitCancellation.Token);
            this.waitCancellation = null;
            trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForRequestReply got {0} in {1}", result.ToDebugString(), result.ProxyClientTagName);

            return result;
        }
        public void SortForm() {
            try {
                // The check skips a source that is already cancelled, and the catch keeps any
                // exception from Cancel away from the caller.
                if (waitCancellation != null && !waitCancellation.IsCancellationRequested) {
                    waitCancellation.Cancel();
                }
            }
            catch (Exception exc) {
                trace.TraceEvent(TraceEventType.Verbose, 0, "CancelWait threw {0}", exc);
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RequestTxRx", SourceLevels.Warning, true);

        public void Dispose() {
            // Repeated calls do nothing once the first has completed.
            if (disposed) {
                return;
            }
            
            SendRequestQueue.Dispose();
            
            replies.Dispose();
            
            disposed = true;
        }
    }
}
