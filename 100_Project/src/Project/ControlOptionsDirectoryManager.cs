/*
 * Reaches a remote client over a WCF duplex session. The OperationContext captured for that client
 * is kept in CurrentContext, and its IProjectServiceCallback callback channel carries both work
 * requests and status queries. The client counts as ready only while the context's channel is in
 * the Opened state. A status query sets the channel's operation timeout from the request and
 * resets it to 60 seconds afterwards. CurrentContext must be set before either call, because a
 * null context makes the call throw; the exception is logged as a warning and rethrown.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ControlOptionsDirectoryManager : ProxyClient
    {
        private OperationContext currentContext;

        public ControlOptionsDirectoryManager(ProxyClientDetails details, Guid uniqueId) : base(details, uniqueId)
        {
            // Putting the unique id in the queue name tells each client's queue apart. The
            // priority is always BelowNormal.
            TxRx = new RequestTxRx("NetworkProxyClient " + uniqueId + " requests", ThreadPriority.BelowNormal);
        }

        private ControlOptionsDirectoryManager(ProxyClientDetails details, Guid uniqueId, RequestTxRx txRx) : base(details, uniqueId)
        {
            TxRx = txRx;
        }

        public OperationContext CurrentContext
        {
            get => currentContext;
            set => currentContext = value;
        }

        /// <summary>
        /// This is null when no context has been set, which makes ShowSymbol, and so CommsReady,
        /// false.
        /// </summary>
        public IContextChannel DetachPackage => CurrentContext?.Channel;
        public bool ShowSymbol => DetachPackage?.State == CommunicationState.Opened;

        public override bool CommsReady => ShowSymbol;

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // Unlike the in-process client, this calls the remote callback directly on the
                // calling thread rather than through TxRx's send queue.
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
                // For example, a StatusTimeoutSeconds of 5 makes the remote GetProcessingStatus
                // call fail after 5 seconds instead of the usual 60. A null channel throws here,
                // and the catch below logs it.
                DetachPackage.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds,
                    request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                // Without this check, a null channel would make the finally block throw its own
                // exception, which would replace the one being rethrown.
                if (DetachPackage != null)
                {
                    // The timeout is reset to a fixed 60 seconds, not to whatever value the
                    // channel had before the call.
                    DetachPackage.OperationTimeout = TimeSpan.FromSeconds(60.0);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The context is copied along with the details, so the clone reports the same
            // readiness and talks over the same channel.
            return new ControlOptionsDirectoryManager(new ProxyClientDetails(Details), UniqueId, TxRx)
            {
                CurrentContext = CurrentContext
            };
        }
    }
}
