namespace Project
{
    using PRIRORA.ProjectLib;
    using System;
    using System.Threading;

    /// <summary>
    /// Proxy Client for work requests on the Local client
    /// </summary>
    internal class NetworkFactoryEditorSerializer : ProxyClient
    {

        /// <summary>
        /// The project.
        /// </summary>
        private readonly IProjectServiceCallback projectCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkFactoryEditorSerializer"/> class.
        /// </summary>
        /// <param name="details">Details of the Proxy Client</param>
        /// <param name="uniqueId">The unique ID of this ProxyClient</param>
        /// <param name="callback">The actual project. Null since the local editor is an IProjectServiceCallback/>.</param>
        /// <param name="priority">Priority for the Local Client's RequestTxRx thread.</param>
        public NetworkFactoryEditorSerializer(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, ThreadPriority priority) : base(details, uniqueId)
        {
            // The callback may be null, in which case CommsReady reports false and nothing should
            // be sent to it.
            projectCallback = callback;
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkFactoryEditorSerializer"/> class for the clone.
        /// </summary>
        private NetworkFactoryEditorSerializer(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, RequestTxRx txRx) : base(details, uniqueId)
        {
            projectCallback = callback;
            TxRx = txRx;
        }

        /// <summary>
        /// Gets a value indicating whether the project is  okay to be called.
        /// </summary>
        public override bool CommsReady => projectCallback != null;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // The request is queued on the request thread instead of being run here, so the caller
            // does not wait for the project to finish.
            TxRx.SendRequestQueue.EnqueueTask(() => ExecuteOnProject(request));
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            return projectCallback.GetProcessingStatus();
        }

        public override ProxyClient Clone()
        {
            // The clone keeps the same ID, callback and request thread but takes its own copy of
            // the details, so both instances share one queue.
            return new NetworkFactoryEditorSerializer(
                new ProxyClientDetails(Details),
                UniqueId,
                projectCallback,
                TxRx);
        }

        /// <summary>
        /// Access the Project.
        /// </summary>
        private void ExecuteOnProject(ClientWorkRequest request)
        {
            projectCallback.ExecuteWorkRequest(request);
        }
    }
}
