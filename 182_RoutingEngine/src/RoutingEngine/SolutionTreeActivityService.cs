/*
 * Base for stream allocation services: it keeps the streaming context and signal specifier given
 * at construction and exposes a Result that subclasses set to report the outcome of their last
 * operation.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Common implementation of stream allocation operations.
    /// </summary>
    internal abstract class SolutionTreeActivityService : DisposableObject
    {
        protected SolutionTreeActivityService(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier)
        {
            StreamingContext = streamingContext;
            SignalSpecifier = signalSpecifier;
        }

        public Result Result { get; protected set; }

        protected IStreamingContext StreamingContext { get; private set; }

        protected ISpecifiesStreamedSignal SignalSpecifier { get; private set; }

        /// <summary>
        /// Identifies the local host, as reported by the context's network manager.
        /// </summary>
        protected HostID GenerateContextAndClonePane => StreamingContext.NetManager.LocalId;

        /// <summary>
        /// Returns the streaming node registered for the host; subclasses treat null as an unknown
        /// node.
        /// </summary>
        protected StreamingNode ViewConnectionAndClonePane(HostID hostId)
        {
            return StreamingContext.Nodes.Get(hostId);
        }

        /// <summary>
        /// Both references are cleared only on the managed path, and base disposal runs in finally
        /// regardless.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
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
