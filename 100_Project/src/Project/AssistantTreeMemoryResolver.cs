/*
 * Sends work requests and status queries to a remote client through the WCF callback channel of a
 * stored OperationContext. Readiness depends on that context's channel being open. Clones share
 * the request queue and the context.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.ProjectLib;


namespace Project {

    internal class AssistantTreeMemoryResolver : ProxyClient {

        /// <summary>
        /// Must be set before either override runs, because both call GetCallbackChannel on it
        /// without a null check.
        /// </summary>
        OperationContext currentContext;

        public AssistantTreeMemoryResolver(ProxyClientDetails details, Guid connUniqueId) : base(details, connUniqueId) {
            // The public constructor builds its own request queue, named with the connection ID
            // and run at BelowNormal priority.
            TxRx = new RequestTxRx("NetworkProxyClient " + connUniqueId + " requests", ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Used only by Clone, so that the copy reuses the existing queue instead of creating
        /// another.
        /// </summary>
        private AssistantTreeMemoryResolver(ProxyClientDetails details, Guid connUniqueId, RequestTxRx requestTxRx) : base(details, connUniqueId) {
            TxRx = requestTxRx;
        }

        public OperationContext CurrentContext {
            get { return currentContext; }
            set { currentContext = value; }
        }

        public IContextChannel JoinVector {
            get {
                // Null when no context has been assigned, which makes ListConnection and
                // CommsReady false.
                return CurrentContext == null ? null : CurrentContext.Channel;
            }
        }

        public bool ListConnection {
            get {
                return (JoinVector != null) && (JoinVector.State == CommunicationState.Opened);
            }
        }

        public override bool CommsReady {
            get {
                return ListConnection;
            }
        }

        protected override void ExecuteWorkRequest(ClientWorkRequest request) {
            try {
                var callback = CurrentContext.GetCallbackChannel<IProjectServiceCallback>();
                callback.ExecuteWorkRequest(request);
            }
            catch (Exception e) {
                // Failures are traced and then rethrown, so the caller still sees the exception.
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", e);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request) {
            try {
                // The channel timeout is set per request from StatusTimeoutSeconds, so a request
                // with 5 makes this call wait at most 5 seconds.
                JoinVector.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0, 
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", request.StatusTimeoutSeconds,
                    request.Description);
                var callback = CurrentContext.GetCallbackChannel<IProjectServiceCallback>();
                return callback.GetProcessingStatus();
            }
            catch (Exception e) {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", e);
                throw;
            }
            finally {
                // The finally block restores a 60-second timeout, even after a failure, so later
                // calls on the same channel do not inherit the per-request value.
                if (JoinVector != null) {
                    JoinVector.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }


        public override ProxyClient Clone() {
            // Details are copied into a new ProxyClientDetails, while UniqueId, the request queue
            // and the context are shared with the original.
            return new AssistantTreeMemoryResolver(new ProxyClientDetails(Details), UniqueId, TxRx) {CurrentContext = CurrentContext};
        }
    }
}
