/*
 * Proxies a remote client reached through a WCF duplex callback channel held in CurrentContext.
 * Work requests and status polls both go through that callback contract, and comms count as ready
 * only while the channel is in the Opened state. Clones share the same RequestRxManager and
 * operation context, so replies and cancellations reach one manager whichever instance they go
 * through.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /////////////////////////////////////////////////////////////////////////////////////////////// 
    // Class representing a proxy for a remote client.                                         // 
    /////////////////////////////////////////////////////////////////////////////////////////////// 
    internal class RemoteProxyClient : ProxyClient
    {
        /// <summary>
        /// Each new proxy gets its own RequestRxManager; the base class routes replies, waits,
        /// cancellation and Dispose through it, so it must be set here.
        /// </summary>
        public RemoteProxyClient(ProxyClientDetails details, Guid uniqueId) : base(details, uniqueId)
        {
            RxManager = new RequestRxManager();
        }

        /// <summary>
        /// Used only by Clone, so that a clone shares the original's manager instead of creating a
        /// fresh one.
        /// </summary>
        private RemoteProxyClient(ProxyClientDetails details, Guid uniqueId, RequestRxManager rxManager) : base(details, uniqueId)
        {
            RxManager = rxManager;
        }

        #region Properties
        /// <summary>
        /// Current operation context for this connection.
        /// </summary>
        public OperationContext CurrentContext { get; set; }

        /// <summary>
        /// Get the operation context channel.
        /// </summary>
        public IContextChannel Channel => CurrentContext?.Channel;

        /// <summary>
        /// Gets a value indicating whether the connection is open.
        /// </summary>
        public bool ChannelOpen => Channel != null && Channel.State == CommunicationState.Opened;

        #endregion

        #region Overridden members required by base class 

        public override bool CommsReady => ChannelOpen;

        /// <summary>
        /// Send the command to the remote client
        /// </summary>
        /// <param name="request"></param>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // Exceptions are logged and rethrown; the base SendRequest then marks the request
                // as a network failure.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", ex);
                throw;
            }
        }


        /// <summary>
        /// Poll status
        /// </summary>
        /// <param name="request"></param>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The status call uses the request's own timeout; a StatusTimeoutSeconds of 5
                // gives a 5 s limit on this poll.
                Channel.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                s_trace.TraceEvent(TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", request.StatusTimeoutSeconds, request.Description);

                ProcessingStatus r = CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
                return r;
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                if (Channel != null)
                {
                    // Reset to 60 s in finally, even when the poll throws, so later calls on the
                    // shared channel do not inherit the per-request status timeout.
                    Channel.OperationTimeout =
                        TimeSpan.FromSeconds(60);
                }
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override ProxyClient Clone()
        {
            // A new Details object is built from this one, while the manager and operation context
            // are shared with the original.
            return new RemoteProxyClient(new ProxyClientDetails(Details), UniqueId, RxManager)
            {
                CurrentContext = CurrentContext
            };
        } 

        #endregion


    }
}
