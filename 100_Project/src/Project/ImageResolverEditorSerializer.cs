namespace Project
{
    using PRIRORA.ProjectLib;
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// Proxy Client for work requests from a remote server
    /// </summary>
    class ImageResolverEditorSerializer : ProxyClient
    {
        /// <summary>
        /// The current operation context.
        /// </summary>
        private OperationContext currentContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageResolverEditorSerializer"/> class.
        /// </summary>
        /// <param name="details">Details about the Proxy Client</param>
        /// <param name="uniqueId">The unique ID of this ProxyClient</param>
        public ImageResolverEditorSerializer(ProxyClientDetails details, Guid uniqueId) : base(details, uniqueId)
        {
            TxRx = new RequestTxRx($"NetworkProxyClient {uniqueId} requests", ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageResolverEditorSerializer"/> for the clone.
        /// </summary>
        private ImageResolverEditorSerializer(ProxyClientDetails details, Guid uniqueId, RequestTxRx txRx) : base(details, uniqueId)
        {
            TxRx = txRx;
        }

        /// <summary>
        /// Gets or sets the current operation context for this proxy client.
        /// </summary>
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

        /// <summary>
        /// Gets channel for the callback into this client's remote server, or null if no operation context.
        /// </summary>
        public IContextChannel ViewServer => CurrentContext?.Channel;

        /// <summary>
        /// Gets a value indicating whether the operation state is opened.
        /// </summary>
        public bool ConnectDatabase => ViewServer?.State == CommunicationState.Opened;

        /// <summary>
        /// Gets a value indicating whether this is okay to be called.
        /// </summary>
        public override bool CommsReady => ConnectDatabase;

        /// <summary>
        /// Execute a command on by calling back on the remote client
        /// </summary>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // Throws a null reference when no operation context has been set; the exception is
                // logged and then rethrown to the caller.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Get the processing status from a remote client
        /// </summary>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // Client callbacks should return immediately, but increase the timeout period to the request timeout.
                ViewServer.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", request.StatusTimeoutSeconds, request.Description);
                // The timeout is set on the shared channel, so it applies to every call made on
                // that channel until it is put back.
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", exception);
                throw;
            }
            finally
            {
                // The channel is read again here because the context can change in the meantime;
                // the timeout is then reset to 60 seconds, which overwrites any value set
                // elsewhere.
                if (ViewServer != null)
                {
                    ViewServer.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The clone shares the request thread and operation context, so both instances call
            // back through the same remote channel.
            return new ImageResolverEditorSerializer(new ProxyClientDetails(Details), UniqueId, TxRx)
            {
                CurrentContext = CurrentContext
            };
        }
    }
}
