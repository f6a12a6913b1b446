namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>Internal access to dynamic streaming nodes.</summary>
    abstract class DynamicStreamingNodeAccessor : DisposableObject
    {
        /// <summary>
        /// Holds the outcome of the last operation by a derived accessor; callers read it when a
        /// method returns null.
        /// </summary>
        private Result result;

        /// <summary>Initializes this object and associates it with the given streaming context and signal specifier.</summary>
        protected DynamicStreamingNodeAccessor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier)
        {
            StreamingContext = context;
            SignalSpecifier = signalSpecifier;
        }

        public Result Result
        {
            get { return result; }
            protected set { result = value; }
        }

        /// <summary>The streaming context passed to this object when it was created.</summary>
        protected IStreamingContext StreamingContext { get; private set; }

        /// <summary>The stream that this object provides access to.</summary>
        protected ISpecifiesStreamedSignal SignalSpecifier { get; private set; }

        /// <summary>The local host ID according to the streaming context's network manager.</summary>
        protected HostID LocalHostId { get { return StreamingContext.NetManager.LocalId; } }

        /// <summary>Gets the streaming node with the specified host ID from the related streaming context.</summary>
        protected StreamingNode GetNode(HostID hostId)
        {
            // May return null for an unknown host; callers turn that into Result.UnknownNode.
            return StreamingContext.Nodes.Get(hostId);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // After disposal every member that goes through the context or the signal
                    // specifier will fail.
                    StreamingContext = null;
                    SignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
