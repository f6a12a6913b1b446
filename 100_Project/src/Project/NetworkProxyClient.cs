/*
 * Represents a client reached over WCF, using the OperationContext captured from that client's
 * call to reach its duplex callback channel. Readiness follows the channel's state. Work requests
 * and status queries go straight through the callback channel on the calling thread, and any
 * failure is logged and then rethrown. Status queries set the channel's operation timeout to the
 * request's own limit for the length of the call. Clones share the context and the request queue
 * of their source.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class NetworkProxyClient : ProxyClient
    {
        private OperationContext currentContext;
        public NetworkProxyClient(ProxyClientDetails details, System.Guid uniqueId) : base(details, uniqueId)
        {
            // Each client gets its own queue, named after its unique ID and run at below-normal
            // priority.
            TxRx = new RequestTxRx("NetworkProxyClient " + uniqueId + " requests", System.Threading.ThreadPriority.BelowNormal);
        }

        private NetworkProxyClient(ProxyClientDetails details, System.Guid uniqueId,
            RequestTxRx txRx) : base(details, uniqueId)
        {
            TxRx = txRx;
        }
        
        public OperationContext CurrentContext
        {
            get { return currentContext; }
            set { currentContext = value; }
        }

        public IContextChannel Channel
        {
            get
            {
                // With no context captured yet there is no channel, which makes ChannelOpen, and
                // so CommsReady, false.
                if (CurrentContext == null)
                    return null;
                return CurrentContext.Channel;
            }
        }

        public bool ChannelOpen
        {
            get { return Channel != null && Channel.State == CommunicationState.Opened; }
        }

        public override bool CommsReady => ChannelOpen;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", e);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The timeout applies to the whole channel, so it is set only for this call; for
                // example, a StatusTimeoutSeconds of 5 makes the remote call fail after five
                // seconds without an answer.
                Channel.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds, request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", e);
                throw;
            }
            finally
            {
                // Restores a 60-second timeout for later calls even when the query failed; the
                // null check covers a context that has no channel.
                if (Channel != null) Channel.OperationTimeout = TimeSpan.FromSeconds(60);
            }
        }

        public override ProxyClient Clone()
        {
            // The context is shared by reference, so the clone talks to the same remote client.
            return new NetworkProxyClient(new ProxyClientDetails(Details), UniqueId, TxRx) {CurrentContext = CurrentContext};
        }
    }

}
