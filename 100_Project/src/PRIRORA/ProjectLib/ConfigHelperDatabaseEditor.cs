/*
 * Represents a remote client reached through a WCF OperationContext and uses that context's
 * callback channel for both work and status calls. The client counts as ready only while the
 * context's channel is in the Opened state. A status call first sets the channel's operation
 * timeout from the request, then puts it back to 60 seconds afterwards. Exceptions from either
 * call are traced as warnings and rethrown. Clones copy the details but share the request queue
 * and the context.
 */
using System;
using System.Threading;
using System.ServiceModel;
namespace PRIRORA.ProjectLib
{
    internal class ConfigHelperDatabaseEditor : ProxyClient
    {
        #region Constructors and Destructors

        public ConfigHelperDatabaseEditor(ProxyClientDetails details, Guid uniqueId)
            : base(details, uniqueId)
        {
            // The queue name includes the client's Guid, and the queue thread runs at BelowNormal
            // priority.
            TxRx = new RequestTxRx("NetworkProxyClient " + uniqueId + " requests", ThreadPriority.BelowNormal);
        }

        private ConfigHelperDatabaseEditor(ProxyClientDetails details, Guid uniqueId, RequestTxRx txRx)
            : base(details, uniqueId)
        {
            TxRx = txRx;
        }
        #endregion

        #region Public Properties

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

        public IContextChannel DisconnectStub
        {
            get
            {
                // Null when no context has been set, so the checks that follow never touch a
                // missing context.
                return CurrentContext == null ? null : CurrentContext.Channel;
            }
        }

        public bool TestEmulator
        {
            get
            {
                // False when there is no context or no channel, or when the channel is in any
                // state other than Opened, such as Faulted or Closed.
                return DisconnectStub != null && DisconnectStub.State == CommunicationState.Opened;
            }
        }

        public override bool CommsReady
        {
            get
            {
                return TestEmulator;
            }
        }
        #endregion

        #region Public Methods

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // The call is made directly on the caller's thread. A null CurrentContext throws
                // here, and the catch block traces and rethrows that exception too.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning, 
                    0, 
                    "ExecuteViaQueue: threw: {0}", 
                    ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The timeout is set on the shared channel, so other calls on that channel during
                // this window use it as well. For example, with StatusTimeoutSeconds of 5, this
                // call gets 5 seconds and the channel returns to 60 seconds afterwards.
                DisconnectStub.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information, 
                    0, 
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", 
                    request.StatusTimeoutSeconds, 
                    request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning, 
                    0, 
                    "GetClientProcessingStatus: threw: {0}", 
                    ex);
                throw;
            }
            finally
            {
                if (DisconnectStub != null)
                {
                    // The channel goes back to 60 seconds whatever value it held before, and even
                    // when the call threw.
                    DisconnectStub.OperationTimeout = TimeSpan.FromSeconds(60.0);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The copy gets new details but keeps the same RequestTxRx and OperationContext, so
            // both objects drive one connection.
            return new ConfigHelperDatabaseEditor(new ProxyClientDetails(Details), UniqueId, TxRx) { CurrentContext = CurrentContext };
        }
        #endregion

        #region Fields

        private OperationContext currentContext;

        #endregion
    }
}
