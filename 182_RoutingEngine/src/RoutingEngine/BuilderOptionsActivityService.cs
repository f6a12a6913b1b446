#region using

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;

#endregion

namespace PRIRORA.RoutingEngine
{
    internal sealed class BuilderOptionsActivityService : SolutionTreeActivityService
    {
        #region Constructors

        public BuilderOptionsActivityService(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier)
            : base(context, signalSpecifier)
        {
        }

        #endregion

        #region Adding

        /// <summary>
        /// Result is set on every path that ends here. reverseConnection is passed through as the
        /// connection the receiver may reuse, and it may be null.
        /// </summary>
        public OriginStream InsertPaneAndClonePane(Connection connection, Connection reverseConnection = null)
        {
            // Retrieve the TX node as a streaming node
            StreamingNode node = ViewConnectionAndClonePane(connection.FromTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Try to close immediately
            OriginStream stream = node.CloseStub(SignalSpecifier, connection);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }

            // If the node is not dynamic, then we're done
            var dNode = node as DynamicStreamingNode;
            if (dNode == null)
            {
                Result = Result.NoStream;
                return null;
            }

            // Try restoring a suitable stream
            return RestoreStreamAndClonePane(dNode, connection, reverseConnection);
        }

        /// <summary>
        /// Reached only after the TX node failed to serve the request directly, so node is always
        /// dynamic here.
        /// </summary>
        private OriginStream RestoreStreamAndClonePane(DynamicStreamingNode node, Connection newConnection, Connection availableConnection)
        {
            OriginStream stream;

            // Retrieve the RX node as a streaming node
            StreamingNode rxNode = ViewConnectionAndClonePane(newConnection.ToTerminal.HostID);
            if (rxNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Try restoring if the connection is not virtual
            if (!newConnection.IsVirtual)
            {
                // Restoring runs before the static check, so a static receiver can still be served
                // by a stream it already has.
                IStreamsIn resultStream = rxNode.QuoteOptions(SignalSpecifier, newConnection, availableConnection);
                if (resultStream != null)
                {
                    // Use the slot of the receiving stream
                    short slotNumber = resultStream.Rx.SlotNumber;

                    // Queue the request on the TX resource
                    stream = node.FreeMenu.IncreaseAction(GenerateContextAndClonePane, SignalSpecifier, newConnection, slotNumber, resultStream);
                    Result = stream != null ? Result.Ok : Result.InsufficientResources;
                    return stream;
                }
            }

            // If the RX node is static, then we're done
            var sNode = rxNode as StaticStreamingNode;
            // A static receiver cannot take a newly created stream.
            if (sNode != null)
            {
                Result = Result.NoStream;
                return null;
            }

            // Create a new stream
            stream = node.FreeMenu.CloseStub(GenerateContextAndClonePane, SignalSpecifier, newConnection);
            if (stream == null)
            {
                // This differs from NoStream: the receiver could accept a stream, but the TX
                // resource did not create one.
                Result = Result.InsufficientResources;
                return null;
            }

            Result = Result.Ok;
            return stream;
        }

        #endregion
    }
}
