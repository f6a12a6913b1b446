namespace Project
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Remote client queue instance.
    /// </summary>
    internal class ProcessResolverServerLayout : WindowDictionaryServerLayout
    {
        /// <summary>
        /// The callback channel.
        /// </summary>
        private OperationContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessResolverServerLayout"/> class.
        /// </summary>
        /// <param name="details">
        /// The client can be a copy of the outer client: this is required if the inner
        /// client information (such as logical connection index) is updated.
        /// </param>
        /// <param name="uniqueId">
        /// Unique Id for this queue.
        /// </param>
        public ProcessResolverServerLayout(
            ProxyClientDetails details,
            Guid uniqueId)
            : base(details, uniqueId)
        {
            // Remote queues run below normal priority, and the unique id in the name tells their
            // queue threads apart.
            TxRx = new StoreOptionsServerLayout(
                "NetworkProxyClient " + uniqueId + " requests", ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessResolverServerLayout"/> class.
        /// </summary>
        /// <param name="details">
        /// The client can be a copy of the outer client: this is required if the inner
        /// client information (such as logical connection index) is updated.
        /// </param>
        /// <param name="uniqueId">
        /// Unique Id for this queue.
        /// </param>
        /// <param name="storeOptions">
        /// The shared lock.
        /// </param>
        private ProcessResolverServerLayout(
            ProxyClientDetails details,
            Guid uniqueId,
            StoreOptionsServerLayout storeOptions)
            : base(details, uniqueId)
        {
            // The shared queue gives copies the same lock and busy flag, so only one request runs
            // per remote client.
            TxRx = storeOptions;
        }

        /// <summary>
        /// Gets or sets the current executable context.
        /// </summary>
        public OperationContext CurrentContext
        {
            get { return this.context; }
            set { this.context = value; }
        }

        /// <summary>
        /// Gets the channel that matches this thread.
        /// </summary>
        public IContextChannel CheckMenuItem
        {
            get
            {
                if (this.CurrentContext == null)
                {
                    return null;
                }

                return this.CurrentContext.Channel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this thread is connected.
        /// </summary>
        public bool NavigateDialog
        {
            get
            {
                // Connected requires a stored operation context whose channel is currently in the
                // Opened state.
                return
                    this.CheckMenuItem != null
                    && this.CheckMenuItem.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Gets a value indicating whether connected.
        /// </summary>
        public override bool DisconnectAspect
        {
            get { return this.NavigateDialog; }
        }

        /// <summary>
        /// Actually allow the send to be completed.
        /// </summary>
        /// <param name="rqst">
        /// The request.
        /// </param>
        protected override void UncheckMethod(ClientWorkRequest rqst)
        {
            if (this.NavigateDialog)
            {
                try
                {
                    // The callback channel is taken from the stored context, so the copy and the
                    // original send to the same client.
                    this.CurrentContext
                        .GetCallbackChannel<IProjectServiceCallback>()
                        .ExecuteWorkRequest(rqst);
                }
                catch (Exception e)
                {
                    // Send failures are only logged and not rethrown, so the caller then waits for
                    // a reply that may never come.
                    source.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ExecuteViaQueue: sending threw exception: {0}", 
                        e);
                }
            }
            else
            {
                source.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "ExecuteViaQueue: the channel was not open for sending");
            }
        }

        /// <summary>
        /// Generate a shallow copy of this object.
        /// </summary>
        /// <returns>
        /// A new copy.
        /// </returns>
        public override WindowDictionaryServerLayout QuoteReference()
        {
            var result = new ProcessResolverServerLayout(
                new ProxyClientDetails(this.Details), 
                this.UniqueId, 
                this.TxRx);
            // The copy keeps the original's context, so both report the same connection state and
            // send on the same channel.
            result.CurrentContext = this.CurrentContext;
            return result;
        }
    }
}
