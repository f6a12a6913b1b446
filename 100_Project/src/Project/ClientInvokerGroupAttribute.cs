/*
 * Wraps a local callback as a proxy client so that work requests run in-process. Each request is
 * placed on a RequestTxRx send queue and executed from there by calling the callback's
 * ExecuteWorkRequest. Status queries skip the queue and go straight to the callback.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using System;
    using System.Threading;

    /// <summary>
    /// Proxy destined to execute commands directly in the local machine.
    /// </summary>
    class ClientInvokerGroupAttribute : ProxyClient
    {
        private readonly IProjectServiceCallback callback;

        public ClientInvokerGroupAttribute(ProxyClientDetails client, Guid uniqueId, IProjectServiceCallback callback, ThreadPriority priority)
                : base(client, uniqueId)
        {
            this.callback = callback;
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Clone uses this constructor so the copy shares this instance's RequestTxRx and callback,
        /// and its requests join the same send queue.
        /// </summary>
        ClientInvokerGroupAttribute(ProxyClientDetails client, Guid uniqueId, IProjectServiceCallback callback, RequestTxRx txRx)
                : base(client, uniqueId)
        {
            this.callback = callback;
            TxRx = txRx;
        }

        public override bool CommsReady
        {
            get { return callback != null; }
        }


        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // Queues the call rather than invoking the callback on the caller's thread.
            TxRx.SendRequestQueue.EnqueueTask(() => ExecuteWorkRequestLocally(request));
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            // Asks the callback directly, without going through the queue; the request argument is
            // not used.
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            var clonedObject = new ClientInvokerGroupAttribute(new ProxyClientDetails(Details), UniqueId, callback, TxRx);
            return clonedObject;
        }

        void ExecuteWorkRequestLocally(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }
    }
}
