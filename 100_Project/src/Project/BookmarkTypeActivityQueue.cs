/*
 * Represents a remote client app as a proxy client reached through a WCF operation context, whose
 * callback channel carries work requests and status queries to that client. CurrentContext
 * supplies the channel, CommsReady reports ready only while that channel is open, and both remote
 * calls go through GetCallbackChannel on the context; any exception is traced as a warning and
 * rethrown. Clone yields a copy with copied details, the same unique Guid, the same request
 * manager and the same context.
 */
namespace Project
{
    using System;
    using System.ServiceModel;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    /// <summary>Proxy client for a remote client app connected via the web service.</summary>
    internal class BookmarkTypeActivityQueue : ProxyClient
    {
        #region Construction

        /// <summary>
        /// Each client built here gets its own request manager; only Clone shares one.
        /// </summary>
        public BookmarkTypeActivityQueue(ProxyClientDetails details, Guid uniqueId)
            : base(details, uniqueId)
        {
            RxManager = new RequestRxManager();
        }

        /// <summary>
        /// Used by Clone so the copy shares the original's request manager instead of starting a
        /// new one.
        /// </summary>
        private BookmarkTypeActivityQueue(ProxyClientDetails details, Guid uniqueId, RequestRxManager rxManager)
            : base(details, uniqueId)
        {
            RxManager = rxManager;
        }
        #endregion // Construction

        #region Properties

        /// <summary>The callback channel to the client web-service.</summary>
        public OperationContext? CurrentContext
        {
            get => currentContext;
            set => currentContext = value;
        }

        public IContextChannel? ClearView
        {
            // Null when no context has been assigned.
            get => CurrentContext?.Channel;
        }

        /// <summary>True when the channel exists and is open.</summary>
        public Boolean ClearStore
        {
            // Any state other than Opened, such as Created, Faulted or Closed, makes the client
            // report not ready.
            get => ClearView != null
                && ClearView.State == CommunicationState.Opened;
        }
        #endregion // Properties

        #region ProxyClient overrides

        public override Boolean CommsReady
        {
            get => ClearStore;
        }

        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception x)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", x);
                throw;
            }
        }

        /// <returns>Status information from the remote client.</returns>
        /// <remarks>
        /// Allows the server to get status data from a client within the status timeout
        /// given by the request.
        /// </remarks>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The status call runs under the request's own timeout, for example
                // StatusTimeoutSeconds of 5 gives a five-second limit, so a client that does not
                // answer fails quickly.
                ClearView.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);

                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds, request.Description);

                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception x)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", x);
                throw;
            }
            finally
            {
                // Set back to a fixed timeout.
                if ( ClearView != null )
                {
                    // Set to 60 seconds whether the call succeeded or threw, so later callbacks on
                    // this channel do not keep the short status timeout.
                    ClearView.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }
        #endregion // ProxyClient overrides

        #region Private data

        private OperationContext? currentContext;
        #endregion // Private data

        public override ProxyClient Clone()
        {
            // The copy keeps the same UniqueId, so it stands for the same client as the original.
            return new BookmarkTypeActivityQueue(new ProxyClientDetails(Details), UniqueId, RxManager)
            {
                CurrentContext = CurrentContext
            };
        }
    }
}
