/*
 * Acts as a ProxyClient for a client whose callback object is held directly rather than looked up
 * from a WCF context. Work requests are queued on the send queue and delivered later. Status
 * queries go straight to the callback.
 */
using System;
using System.Threading;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project {
    internal class TreeNodeSerializerMemoryResolver : ProxyClient {

        /// <summary>
        /// A null callback makes CommsReady false, and it is never reassigned after construction.
        /// </summary>
        private readonly IProjectServiceCallback callback;

        public TreeNodeSerializerMemoryResolver(ProxyClientDetails details, Guid connUniqueId, IProjectServiceCallback clientCallback, ThreadPriority sendRequestQueueThreadPriority) : base(details, connUniqueId) {
            callback = clientCallback;
            // The public constructor creates its own queue at the priority the caller chooses.
            TxRx = new RequestTxRx("Local ProxyClient requests", sendRequestQueueThreadPriority);
        }

        /// <summary>
        /// Used only by Clone, which shares the callback and the queue.
        /// </summary>
        private TreeNodeSerializerMemoryResolver(ProxyClientDetails details, Guid connUniqueId, IProjectServiceCallback clientCallback, RequestTxRx requestTxRx) : base(details, connUniqueId) {
            callback = clientCallback;
            TxRx = requestTxRx;
        }

        public override bool CommsReady {
            get {
                return callback != null;
            }
        }

        protected override void ExecuteWorkRequest(ClientWorkRequest request) {
            // ExecuteWorkRequest returns once the task is enqueued, and the callback is invoked
            // later from the queue by ListProcess.
            TxRx.SendRequestQueue.EnqueueTask(() => ListProcess(request)); //Inline the most simple logic. Put other logic in a method.
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request) {
            // This call runs synchronously on the caller's thread and does not pass through the
            // queue.
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone() {
            return new TreeNodeSerializerMemoryResolver(new ProxyClientDetails(Details), UniqueId, callback, TxRx);
        }

        private void ListProcess(ClientWorkRequest request) {
            callback.ExecuteWorkRequest(request);
        }
    }
}
