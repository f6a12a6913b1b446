/*
 * Finds or builds the terminal stream at the host where a connection ends. It first asks the
 * destination node for an existing line on the signal's transmit slot. If that fails and the node
 * is dynamic, the node's navigate condition tries again from the local host. The outcome is left
 * in the inherited Result.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal class MemoryLoaderConditionInfo : PageQueueConditionInfo
    {
        public MemoryLoaderConditionInfo(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier, AddinSetConditionInfo signalInfo)
            : base(streamingContext, signalSpecifier)
        {
            this.signalInfo = signalInfo;
        }

        /// <summary>
        /// Every failure returns null and leaves the reason in Result: UnknownNode when the host
        /// has no node, NoStream for a static node, and InsufficientResources otherwise.
        /// </summary>
        public TerminalStream GetTerminalStream(Connection connection)
        {
            StreamingNode node = GetNode(connection.ToTerminal.HostID);
            if(node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The same transmit slot number is used for the direct lookup and for the dynamic
            // fallback.
            short slotNumber = (signalInfo.LoadCondition as IStreamsOut).Tx.SlotNumber;
            TerminalStream tx = node.NavigateLine(SignalSpecifier, connection, slotNumber);
            if(tx != null)
            {
                Result = Result.Ok;
            }
            else if(node is StaticStreamingNode)
            {
                Result = Result.NoStream;
            }
            else
            {
                // A node that is neither static nor dynamic leaves dynamicNode null, so tx stays
                // null and the result is InsufficientResources.
                var dynamicNode = node as DynamicStreamingNode;
                if(dynamicNode != null)
                {
                    tx = dynamicNode.NavigateCondition.NavigateLine(LocalHostID, SignalSpecifier, connection, slotNumber);
                }

                if(tx == null)
                {
                    Result = Result.InsufficientResources;
                }
                else
                {
                    Result = Result.Ok;
                }
            }

            // When a dynamic node creates the stream, Result is set to Ok.
            return tx;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    signalInfo = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        AddinSetConditionInfo signalInfo;
    }
}
