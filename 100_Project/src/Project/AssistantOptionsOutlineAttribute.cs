/*
 * A ProxyClient that sends work requests and status queries to a remote client through the WCF
 * callback channel of the OperationContext it stores. It reports itself ready only while that
 * context has a channel in the Opened state. A status query sets the channel's operation timeout
 * to the request's own value for that one call, then sets it back to 60 seconds. Clone gives a
 * copy that shares the same request queue and context, so both send over one channel.
 */
using System;
using System.ServiceModel;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    class AssistantOptionsOutlineAttribute : ProxyClient
    {
        /// <summary>
        /// Every call goes through this context's channel and callback; while it is null,
        /// CommsReady is false.
        /// </summary>
        private OperationContext currentContext;

        public AssistantOptionsOutlineAttribute(ProxyClientDetails details, Guid uid)
            :base(details, uid)
        {
            // The public constructor makes its own request queue at below-normal priority, named
            // with the client's uid.
            TxRx = new RequestTxRx($"NetworkProxyClient {uid} requests", ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Used only by Clone, so the copy reuses the existing RequestTxRx instead of creating a
        /// second one.
        /// </summary>
        private AssistantOptionsOutlineAttribute(ProxyClientDetails details, Guid uid, RequestTxRx txrx)
            : base(details, uid)
        {
            TxRx = txrx;
        }

        public OperationContext CurrentContext { get => currentContext; set => currentContext = value; }

        public IContextChannel ResolveOutline => CurrentContext?.Channel;

        /// <summary>
        /// True only when a context is set, it has a channel, and that channel is Opened; a null
        /// context, a missing channel or any other state gives false.
        /// </summary>
        public bool BuildMethod => ResolveOutline != null && ResolveOutline.State == CommunicationState.Opened;

        public override bool CommsReady => BuildMethod;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // The callback runs on the calling thread; any exception is traced as a warning
                // and rethrown so the caller still sees the failure.
                CurrentContext
                    .GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", e);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The request's timeout covers only this status call; for example,
                // StatusTimeoutSeconds of 5 lets GetProcessingStatus run for at most 5 seconds.
                ResolveOutline.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds, request.Description);

                var status = CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
                return status;
            }
            catch (Exception e)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "GetClientProcessingStatus: threw: {0}", e);
                throw;
            }
            finally
            {
                // This runs in finally whether the call returned or threw, so later calls on the
                // same channel don't keep the status timeout; the null check covers a context or
                // channel that is gone by now.
                if (ResolveOutline != null)
                {
                    ResolveOutline.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The clone gets a new ProxyClientDetails built from Details, but the same TxRx and
            // CurrentContext as the original.
            return new AssistantOptionsOutlineAttribute(new ProxyClientDetails(Details), UniqueId, TxRx) {
                CurrentContext = CurrentContext };
        }
    }
}
