namespace Project
{
    using System;

    using PRIRORA.ProjectLib;

    using ThreadPriority = System.Threading.ThreadPriority;

    /// <summary>
    /// Remote queue instance.
    /// </summary>
    internal class QueueHelperServerLayout : WindowDictionaryServerLayout
    {
        /// <summary>
        /// The connection channel.
        /// </summary>
        private readonly IProjectServiceCallback connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueHelperServerLayout"/> class.
        /// </summary>
        /// 
        /// <param name="session">
        /// The client.
        /// </param>
        /// <param name="uniqueId">
        /// The unique Id.
        /// </param>
        /// 
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// 
        /// <param name="priority">
        /// The process Priority.
        /// </param>
        public QueueHelperServerLayout(ProxyClientDetails session, Guid uniqueId, IProjectServiceCallback connection, ThreadPriority priority)
            : base(session, uniqueId)
        {
            this.connection = connection;
            // Each public construction creates its own request queue, with its own lock and busy
            // flag.
            TxRx = new StoreOptionsServerLayout("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueHelperServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The client.
        /// </param>
        /// <param name="uniqueId">
        /// The unique Id.
        /// </param>
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// <param name="storeOptions">
        /// The existing lock.
        /// </param>
        private QueueHelperServerLayout(ProxyClientDetails session, Guid uniqueId, IProjectServiceCallback connection, StoreOptionsServerLayout storeOptions)
            : base(session, uniqueId)
        {
            this.connection = connection;
            // The private constructor reuses the existing queue, so the copy and the original
            // serialize their requests together.
            TxRx = storeOptions;
        }

        /// <summary>
        /// Gets a value indicating whether connected.
        /// </summary>
        public override bool DisconnectAspect
        {
            // Connected only means a callback exists. A closed or faulted channel is still
            // reported as connected here.
            get { return !(this.connection == null); }
        }

        /// <summary>
        /// Actually execute the request.
        /// </summary>
        /// <param name="rqst">
        /// The request.
        /// </param>
        protected override void UncheckMethod(ClientWorkRequest rqst)
        {
            // Any exception from the callback goes up to SortReference's catch, which marks the
            // request failed and clears the busy flag.
            this.connection.ExecuteWorkRequest(rqst);
        }

        /// <summary>
        /// Generate a shallow copy of this object.
        /// </summary>
        /// <returns>
        /// A new copy.
        /// </returns>
        public override WindowDictionaryServerLayout QuoteReference()
        {
            // The client details are copied, so changes to the copy's details don't affect the
            // original. The connection and queue are shared.
            var result = new QueueHelperServerLayout(
                new ProxyClientDetails(this.Details), 
                this.UniqueId, 
                this.connection, 
                this.TxRx);
            return result;
        }
    }
}
