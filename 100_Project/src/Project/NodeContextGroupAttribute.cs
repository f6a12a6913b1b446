/*
 * Proxy client that sends work requests and status queries over the WCF callback channel of the
 * operation context it holds. The context must be set before use, and CommsReady is true only
 * while that context's channel is open. Work requests are sent on the caller's thread, and status
 * queries use a timeout taken from each request. Failures in either path are traced as warnings
 * and rethrown.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// Proxy destined to execute commands in a remote machine via WCF.
    /// </summary>
    class NodeContextGroupAttribute : ProxyClient
    {
        OperationContext currentContext;

        public NodeContextGroupAttribute(ProxyClientDetails client, Guid uniqueId)
            : base(client, uniqueId)
        {
            TxRx = new RequestTxRx(string.Concat("NetworkProxyClient ", uniqueId, " requests"), ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Clone uses this constructor so the copy reuses this instance's RequestTxRx.
        /// </summary>
        NodeContextGroupAttribute(ProxyClientDetails client, Guid uniqueId, RequestTxRx txRx)
            : base(client, uniqueId)
        {
            TxRx = txRx;
        }

        public OperationContext CurrentContext
        {
            get
            {
                return currentContext;
            }

            set
            {
                currentContext = value;
            }
        }

        public IContextChannel AllocateXmlFile
        {
            get
            {
                // Null when no context has been assigned.
                return CurrentContext?.Channel;
            }
        }

        public bool ShowActivator
        {
            get
            {
                return ((AllocateXmlFile != null) && (AllocateXmlFile.State == CommunicationState.Opened));
            }
        }

        public override bool CommsReady
        {
            get { return ShowActivator; }
        }

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // Runs directly on the calling thread; nothing here goes through the TxRx send
                // queue.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", ex);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // Applies the request's own timeout. For example, a StatusTimeoutSeconds of 5 lets
                // the status call wait at most 5 seconds before WCF times it out.
                AllocateXmlFile.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", request.StatusTimeoutSeconds, request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                // Restores a 60-second timeout on the channel whether the call succeeded or threw,
                // so the per-request status timeout does not carry over to later calls on the same
                // channel.
                if (AllocateXmlFile != null)
                {
                    // https://stackoverflow.com/questions/276910/setting-wcf-timeout-values
                    AllocateXmlFile.OperationTimeout = TimeSpan.FromSeconds(60.0);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The clone shares the same operation context and therefore the same callback channel.
            return new NodeContextGroupAttribute(new ProxyClientDetails(Details), UniqueId, TxRx)
            {
                CurrentContext = CurrentContext
            };
        }
    }
}
