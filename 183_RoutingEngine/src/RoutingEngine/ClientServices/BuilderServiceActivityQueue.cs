namespace RoutingEngine.ClientServices
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Routing;
    using PRIRORA.Severity;

    /// <summary>
    /// Serves as a base class for routing services.
    /// </summary>
    internal abstract class BuilderServiceActivityQueue : MethodTypeActivityQueue<WindowLoaderActivityQueue, IRoutingServiceCallback>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderServiceActivityQueue"/> class.
        /// </summary>
        /// <param name="sessionName">
        /// The session name.
        /// </param>
        /// <param name="traceSource">
        /// The trace source.
        /// </param>
        protected BuilderServiceActivityQueue(string sessionName, SeverityTraceSource traceSource)
            : base(sessionName, traceSource)
        {
        }

        /// <summary>
        /// Sends a message to the client.
        /// </summary>
        /// <param name="message">The message to send.</param>
        public override void SendMessage(MsgEventArgs message)
        {
            // The message is delivered to the client through the callback channel shared by the
            // routing services derived from this class.
            this.MakeAnnouncement(callback => callback.ProcessMessage(message));
        }
    }
}
