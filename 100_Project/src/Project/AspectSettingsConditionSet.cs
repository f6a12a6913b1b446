/*
 * Routes work requests from a proxy client to an in-process callback. ExecuteWorkRequest does not
 * run the request itself; it puts a task on the TxRx send queue, and the queue later calls
 * InsertBuilder, which passes the request to the callback. Status queries skip the queue and go
 * straight to the callback. Clone makes a new instance that shares the callback and the request
 * queue with the original.
 */
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal class AspectSettingsConditionSet : ProxyClient
    {
        #region Member Variables

        private readonly IProjectServiceCallback _callback;

        #endregion

        #region Construction and Destruction

        public AspectSettingsConditionSet(ProxyClientDetails details, System.Guid uniqueId, 
            IProjectServiceCallback callback, ThreadPriority threadPriority)
            : base(details, uniqueId)
        {
            _callback = callback;

            // The public constructor builds its own RequestTxRx at the given thread priority,
            // while the private one takes an existing RequestTxRx.
            TxRx = new RequestTxRx("Local ProxyClient requests",
                threadPriority);
        }

        /// <summary>
        /// Only Clone uses this constructor, so a clone and its original feed the same request
        /// queue.
        /// </summary>
        private AspectSettingsConditionSet(ProxyClientDetails details, System.Guid uniqueId, 
            IProjectServiceCallback callback,
            RequestTxRx existingTxRx) : base(details, uniqueId)
        {
            _callback = callback;
            TxRx = existingTxRx;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Readiness depends only on whether a callback was supplied.
        /// </summary>
        public override bool CommsReady => _callback != null;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns as soon as the task is queued; the callback runs later when the send queue
        /// processes it.
        /// </summary>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // Queue up the work request
            TxRx.SendRequestQueue.EnqueueTask(() => InsertBuilder(request));
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            // Called directly on the caller's thread, so it can run while queued work requests are
            // still pending.
            return _callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            // Details are copied through the ProxyClientDetails constructor, while UniqueId,
            // callback and TxRx are the same values the original holds.
            return new AspectSettingsConditionSet(new ProxyClientDetails(Details), UniqueId, _callback, TxRx);
        }

        #endregion

        #region Private Methods

        private void InsertBuilder(ClientWorkRequest request)
        {
            _callback.ExecuteWorkRequest(request);
        }

        #endregion
    }
}
