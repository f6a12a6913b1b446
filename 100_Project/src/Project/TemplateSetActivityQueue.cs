using System;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Proxy Client providing local forwarding to a Project Service Model.
    /// </summary>
    /// <remarks>Suitable for use directly by GUI, or by other Project Services.</remarks>
    internal class TemplateSetActivityQueue : ProxyClient
    {
        private readonly IProjectServiceCallback _projectServiceModel = null;
        private readonly PcActionQueue _sendRequestQueue;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="details">Name and Type values (value) - being passed-through, just included here for convenience.</param>
        /// <param name="uniqueID">UniqueID (value) to identify this instance - being passed-through, here for convenience.</param>
        /// <param name="psmCallback">Callback for this client to originate requests.</param>
        /// <param name="sendRequestQueueThreadPriority">Thread priority for the Send Request Queue processor.</param>
        public TemplateSetActivityQueue(ProxyClientDetails details, Guid uniqueID,
            IProjectServiceCallback psmCallback, ThreadPriority sendRequestQueueThreadPriority)
            : base(details, uniqueID)
        {
            _projectServiceModel = psmCallback;
            // One queue per client runs requests one at a time and in order on a thread of the
            // given priority.
            _sendRequestQueue = new PcActionQueue($"Local {details.Type} ProxyClient requests", s_trace,
                sendRequestQueueThreadPriority);
            RxManager = new RequestRxManager();
        }

        /// <summary>
        /// Constructor used to support cloning.
        /// </summary>
        /// <param name="details">Details to use.</param>
        /// <param name="uniqueID">Unique ID to use.</param>
        /// <param name="psmCallback">Project service model callback to use.</param>
        /// <param name="queue">Work request queue to use.</param>
        private TemplateSetActivityQueue(ProxyClientDetails details, Guid uniqueID,
            IProjectServiceCallback psmCallback, PcActionQueue queue)
            : base(details, uniqueID)
        {
            _projectServiceModel = psmCallback;
            _sendRequestQueue = queue;
        }

        /// <summary>
        ///     The Send Request Queue.
        /// </summary>
        /// <remarks>Used to ensure that GUI only sends one request at a time per "channel" / request queue.</remarks>
        /// <example>
        ///     Each connection has its own request queue.
        /// </example>
        private PcActionQueue SendRequestQueue => _sendRequestQueue;

        /// <summary>
        ///     Returns whether this client is ready to send requests.
        /// </summary>
        public override bool CommsReady => _projectServiceModel != null;

        /// <summary>
        ///     Execute a work request asynchronously.
        /// </summary>
        /// <param name="request">Work request to execute.</param>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // The request is only queued here; the service call runs later on the queue's thread,
            // and requests complete in the order they were queued.
            SendRequestQueue.EnqueueTask(() => { IncreasePlugin(request); });
        }

        /// <summary>
        ///     Get the remote client's current processing status.
        /// </summary>
        /// <param name="request">The request whose processing status resulted in a timeout occurring on the remote client.</param>
        /// <returns>The processing status of the remote client.</returns>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            // This call happens with no null check, so it assumes a service callback was supplied.
            return _projectServiceModel.GetProcessingStatus();
        }

        /// <summary>
        ///     Get a clone of this object.
        /// </summary>
        /// <returns>A clone of this object.</returns>
        public override ProxyClient Clone()
        {
            // A clone shares the original's queue and receive manager, so requests from both stay
            // in one serial order.
            return new TemplateSetActivityQueue(new ProxyClientDetails(Details), UniqueId, _projectServiceModel,
                SendRequestQueue)
            { RxManager = RxManager };
        }

        /// <summary>
        ///     Forward work request to remote entity.
        /// </summary>
        /// <param name="request">
        ///     <see cref="ClientWorkRequest"/> to forward.
        /// </param>
        private void IncreasePlugin(ClientWorkRequest request)
        {
            _projectServiceModel.ExecuteWorkRequest(request);
        }


        /// <summary>
        ///     Shutdown and dispose of this client.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // The base is disposed first, then the queue; since clones share this queue, disposing
            // one client stops the queue for its clones as well.
            SendRequestQueue.Dispose();
        }
    }
}
