/*
 * Delivers work requests to a client in the same process through an IProjectServiceCallback held
 * directly, with no network channel. Work requests are queued on a RequestTxRx, so the caller
 * returns at once and the callback runs later on the queue's thread. Status queries call the
 * callback synchronously. Clones share the callback, the queue and the reply manager with the
 * instance they came from.
 */
using System.Threading;
namespace PRIRORA.ProjectLib
{
    internal class LocalProxyClient : ProxyClient
    {
        private readonly IProjectServiceCallback callback;
        private readonly RequestTxRx TxRx;

        public LocalProxyClient(ProxyClientDetails details, System.Guid uniqueId, IProjectServiceCallback callback,
            ThreadPriority priority) : base(details, uniqueId)
        {
            this.callback = callback;
            RxManager = new RequestRxManager();
            // The queue is created at the requested thread priority, and every clone of this
            // instance uses this same queue.
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Used by Clone, so that clones share the original's request queue and reply manager and do not start a new
        /// one.
        /// </summary>
        private LocalProxyClient(ProxyClientDetails details, System.Guid uniqueId,
            IProjectServiceCallback callback, RequestTxRx txRx, RequestRxManager rxManager) :
            base(details, uniqueId)
        {
            this.callback = callback;
            RxManager = rxManager;
            TxRx = txRx;
        }

        public override bool CommsReady
        {
            // Readiness depends only on a callback having been supplied; nothing here queries the
            // client itself.
            get { return callback != null; }
        }

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            TxRx.SendRequestQueue.EnqueueTask(() => ForwardWorkRequest(request));
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            // Details are copied so the clone can change its own, while its identity, callback and
            // queue stay shared.
            return new LocalProxyClient(new ProxyClientDetails(Details), UniqueId, callback, TxRx, RxManager);
        }

        private void ForwardWorkRequest(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }
    }
}
