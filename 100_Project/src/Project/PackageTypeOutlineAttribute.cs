/*
 * A ProxyClient for a client reached in-process through a callback object held directly. Work
 * requests go to TxRx's send queue as tasks instead of being called inline; status queries call
 * the callback directly on the caller's thread. It is ready whenever the callback is non-null, and
 * Clone shares both the callback and the queue.
 */
using System;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    class PackageTypeOutlineAttribute : ProxyClient
    {
        private readonly IProjectServiceCallback callback;

        public PackageTypeOutlineAttribute(ProxyClientDetails details, Guid uid, IProjectServiceCallback callback, ThreadPriority threadPriority)
            :base(details, uid)
        {
            this.callback = callback;
            TxRx = new RequestTxRx("Local ProxyClient requests", threadPriority);
        }

        /// <summary>
        /// Used only by Clone, so the copy keeps the same callback and RequestTxRx.
        /// </summary>
        private PackageTypeOutlineAttribute(ProxyClientDetails details, Guid uid, IProjectServiceCallback callback, RequestTxRx txrx)
            : base(details, uid)
        {
            this.callback = callback;
            TxRx = txrx;
        }

        public override bool CommsReady => callback != null;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // ExecuteWorkRequest returns once the task is queued; the callback's result or
            // exception surfaces inside the queue, not here.
            TxRx.SendRequestQueue.EnqueueTask(() => { ExecuteOnCallback(request); });
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            // Unlike ExecuteWorkRequest, this is synchronous and sets no timeout.
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            return new PackageTypeOutlineAttribute(new ProxyClientDetails(Details), UniqueId, callback, TxRx);
        }

        private void ExecuteOnCallback(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }
    }
}
