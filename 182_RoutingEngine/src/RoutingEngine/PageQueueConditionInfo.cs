/*
 * Base class for condition-info objects that look up streaming nodes. It holds the streaming
 * context and signal specifier, offers node lookup by host and the local host ID, and exposes a
 * Result that derived classes set. Disposal clears both references, after which GetNode and
 * LocalHostID can no longer be used.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    internal abstract class PageQueueConditionInfo : EphemeralObject
    {
        protected PageQueueConditionInfo(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier)
        {
            StreamingContext = streamingContext;
            SignalSpecifier = signalSpecifier;
        }

        public Result Result { get; protected set; }

        protected IStreamingContext StreamingContext { get; private set; }
        protected ISpecifiesStreamedSignal SignalSpecifier { get; private set; }
        /// <summary>
        /// Read through the context on each access, so it follows the net manager's current local
        /// ID.
        /// </summary>
        protected HostID LocalHostID { get { return StreamingContext.NetManager.LocalID; } }

        protected StreamingNode GetNode(HostID hostId)
        {
            // Find the streaming node of the specified host.
            return StreamingContext.Nodes.Get(hostId);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    StreamingContext = null;
                    SignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
