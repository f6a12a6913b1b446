/*
 * Serves work requests through an in-process callback object instead of a network channel. Work
 * requests are wrapped in a lambda and handed to the send queue of a RequestTxRx built with the
 * given thread priority, and that lambda later passes them to the callback. Status queries skip
 * the queue and call the callback directly. A clone shares the same callback and the same
 * RequestTxRx as its source, so both feed one queue.
 */
using System;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class BitmapSiteDirectoryManager : ProxyClient
    {
        private readonly IProjectServiceCallback callback;

        public BitmapSiteDirectoryManager(
            ProxyClientDetails details,
            Guid uniqueId,
            IProjectServiceCallback callback,
            ThreadPriority priority) : base(details, uniqueId)
        {
            this.callback = callback;
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        private BitmapSiteDirectoryManager(
            ProxyClientDetails details,
            Guid uniqueId,
            IProjectServiceCallback callback,
            RequestTxRx txRx) : base(details, uniqueId)
        {
            this.callback = callback;
            TxRx = txRx;
        }

        /// <summary>
        /// This only checks that a callback was supplied. It does not check whether the callback
        /// can currently accept work.
        /// </summary>
        public override bool CommsReady => callback != null;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // The request is not run here. It is enqueued, so this method does not wait for the
            // callback to handle it.
            TxRx.SendRequestQueue.EnqueueTask(
                () =>
                {
                    ExecuteOnCallback(request);
                });
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            // This call is synchronous, unlike ExecuteWorkRequest, and the request argument is not
            // used.
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            // The details are copied through the ProxyClientDetails constructor, but the callback
            // and TxRx are passed as the same instances.
            return new BitmapSiteDirectoryManager(new ProxyClientDetails(Details), UniqueId, callback, TxRx);
        }

        private void ExecuteOnCallback(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }
    }
}
