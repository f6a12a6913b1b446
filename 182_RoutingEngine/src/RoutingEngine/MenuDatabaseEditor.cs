/*
 * Base class for the stream hookup editors. It keeps the streaming context and signal specifier
 * given at construction, and exposes a Result that derived classes set to record each operation's
 * outcome. It also offers the local host ID and a node lookup by host ID; both go through the
 * context, so they need it to be non-null.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides the infrastructure for hooking up streams going in a specific direction over a specific path. The directional part
    /// is taken care of by the derived classes, and involves origination streams vs. through streams, and incoming connection vs. 
    /// outgoing connection scenarios.
    /// </summary>
    internal abstract class MenuDatabaseEditor : DisposableObject
    {
        private Result result;
        private IStreamingContext streamingContext;
        private ISpecifiesStreamedSignal signalSpecifier;

        protected MenuDatabaseEditor(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier)
        {
            StreamingContext = streamingContext;
            SignalSpecifier = signalSpecifier;
        }

        /// <summary>
        /// Holds the outcome of the most recent hookup call. Callers read it to learn why a null
        /// stream came back.
        /// </summary>
        public Result Result
        {
            get
            {
                return result;
            }

            protected set
            {
                result = value;
            }
        }

        protected IStreamingContext StreamingContext
        {
            get
            {
                return streamingContext;
            }

            private set
            {
                streamingContext = value;
            }
        }

        protected ISpecifiesStreamedSignal SignalSpecifier
        {
            get
            {
                return signalSpecifier;
            }

            private set
            {
                signalSpecifier = value;
            }
        }

        /// <summary>
        /// The local host ID from the network manager, which derived editors pass to stream
        /// builders.
        /// </summary>
        protected HostID SplitTeltanexAndExtractControl
        {
            get
            {
                return StreamingContext.NetManager.LocalId;
            }
        }

        /// <summary>
        /// Derived editors treat a null result as Result.UnknownNode.
        /// </summary>
        protected StreamingNode EnableEditorAndExtractControl(HostID hostId)
        {
            return StreamingContext.Nodes.Get(hostId);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing is done inside try so that base disposal in finally always runs.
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
