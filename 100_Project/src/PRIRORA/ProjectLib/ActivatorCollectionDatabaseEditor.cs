/*
 * Forwards work requests to a callback in the same process and reads processing status from that
 * callback. Each work request is queued on the request thread owned by RequestTxRx, so the
 * callback runs there and not on the caller's thread. Status calls are not queued: they go
 * straight to the callback on the calling thread. Clones share the callback and the same request
 * queue.
 */
using System;
using System.Threading;
namespace PRIRORA.ProjectLib
{
    internal class ActivatorCollectionDatabaseEditor : ProxyClient
    {
        #region Constructors and Destructors

        public ActivatorCollectionDatabaseEditor(
            ProxyClientDetails details, 
            Guid uniqueId, 
            IProjectServiceCallback serviceCallback, 
            ThreadPriority priority)
            : base(details, uniqueId)
        {
            callback = serviceCallback;
            // Each instance made through this constructor gets its own request queue, and the
            // queue's thread runs at the given priority.
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Used only by Clone, so that the copy reuses the original's RequestTxRx instead of
        /// starting another queue.
        /// </summary>
        private ActivatorCollectionDatabaseEditor(
            ProxyClientDetails details, 
            Guid uniqueId, 
            IProjectServiceCallback serviceCallback, 
            RequestTxRx txRx)
            : base(details, uniqueId)
        {
            callback = serviceCallback;
            TxRx = txRx;
        }
        #endregion

        #region Public Properties

        public override bool CommsReady
        {
            get
            {
                // Readiness depends only on a callback being present; nothing checks whether the
                // callback can still answer.
                return callback != null;
            }
        }
        #endregion

        #region Public Methods

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // The caller returns as soon as the request is queued, before the callback has run.
            TxRx.SendRequestQueue.EnqueueTask(new Action(() => SortStream(request)));
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            return callback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            return new ActivatorCollectionDatabaseEditor(
                new ProxyClientDetails(Details), 
                UniqueId, 
                callback, 
                TxRx);
        }
        #endregion

        #region Methods

        private void SortStream(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }
        #endregion

        #region Fields

        private readonly IProjectServiceCallback callback;

        #endregion
    }
}
