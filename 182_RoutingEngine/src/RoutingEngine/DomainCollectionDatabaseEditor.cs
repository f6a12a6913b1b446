namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles hooking up streaming paths that contain a connection that's "flowing towards" its destination, or more generally,
    /// hooking up end-to-end streaming paths that stream data out of their origination connections in correct stream index order.
    /// </summary>
    /// <remarks>From an origination node's perspective, streams originate from origination streams, whereas through streaming paths
    /// that stream data out using the shortcut through stream mechanism rather than an origination stream do not originate from any
    /// streaming connection maintained by the origination node itself. That's why this class is "outfacing": Its methods
    /// specifically deal with setting up those streaming connections that stream data out of this node. </remarks>
    internal sealed class DomainCollectionDatabaseEditor : MenuDatabaseEditor
    {
        public DomainCollectionDatabaseEditor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier)
            : base(context, signalSpecifier)
        {
        }

        /// <summary>
        /// Result is set on every failure path, so callers should read it whenever null comes back.
        /// </summary>
        public OriginStream OrderSelectionAndExtractControl(Connection connection, Connection previousConnection = null)
        {
            StreamingNode node = EnableEditorAndExtractControl(connection.FromTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // A stream the node already provides is used before anything is built.
            OriginStream originStream = node.BatchBuildMemory(SignalSpecifier, connection);
            if (originStream != null)
            {
                Result = Result.Ok;
                return originStream;
            }

            var dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode == null)
            {
                Result = Result.NoStream;
                return null;
            }

            // Only dynamic nodes can build a new origin stream; a static node with no stream ends
            // with NoStream.
            return BuildOriginStream(dynamicNode, connection, previousConnection);
        }

        private OriginStream BuildOriginStream(DynamicStreamingNode originNode, Connection connection, Connection previousConnection)
        {
            OriginStream originStream = null;
            StreamingNode targetNode = EnableEditorAndExtractControl(connection.ToTerminal.HostID);
            if (targetNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            if (!connection.IsVirtual)
            {
                // For a real connection, reuse an incoming stream the target already has and match
                // its slot number.
                IStreamsIn incomingStream = targetNode.JoinCondition(SignalSpecifier, connection, previousConnection);
                if (incomingStream != null)
                {
                    short slotNumber = incomingStream.Rx.SlotNumber;
                    originStream = originNode.StreamBuilder.BatchBuildMemory(SplitTeltanexAndExtractControl, SignalSpecifier, connection, slotNumber, incomingStream);
                    Result = originStream == null ? Result.InsufficientResources : Result.Ok;
                    return originStream;
                }
            }

            // A static target cannot accept a newly built stream, so the lookup above was its only
            // option.
            if (targetNode is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }

            // The local host id is passed along; a null result here means allocation failed.
            originStream = originNode.StreamBuilder.JoinCondition(SplitTeltanexAndExtractControl, SignalSpecifier, connection);
            if (originStream == null)
            {
                Result = Result.InsufficientResources;
                return null;
            }
            Result = Result.Ok;
            return originStream;
        }
    }
}
