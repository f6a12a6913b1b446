namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// Provides access to the instances of a dynamic streaming node required for allocating an origin stream.
    /// Also provides access to the result code for the last operation.
    /// </summary>
    sealed class OriginStreamAccessor : DynamicStreamingNodeAccessor
    {
        public OriginStreamAccessor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier)
            : base(context, signalSpecifier)
        {
        }

        /// <summary>Publishes a new origin stream from the source terminal of the given connection.</summary>
        /// <param name="connection">The connection to be routed.</param>
        /// <param name="alternative">An optional further connection passed on when a new stream has to be allocated.</param>
        /// <returns>The allocated stream, or null if the stream couldn't be allocated (in which case, <see cref="P:Result"/>
        /// is updated to indicate the reason for failure).</returns>
        public OriginStream PublishOriginStream(Connection connection, Connection alternative = null)
        {
            // The stream is published at the host where the connection starts.
            var node = GetNode(connection.FromTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            // An existing path at the source node is reused before anything new is allocated.
            var stream = node.CheckPath(SignalSpecifier, connection);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }
            // Only a dynamic node can allocate a new stream; a static node without a path gives
            // NoStream.
            var dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode == null)
            {
                Result = Result.NoStream;
                return null;
            }
            return AllocateOriginStream(dynamicNode, connection, alternative);
        }

        /// <summary>Creates a new origin stream for the given connection through the given dynamic streaming node.</summary>
        /// <param name="dynamicNode">The dynamic streaming node asked to allocate the stream.</param>
        /// <param name="connection">The connection whereat to allocate the new origin stream.</param>
        /// <param name="alternative">A further connection used when looking for an existing input at the destination node.</param>
        /// <returns>The allocated stream, or null if the stream couldn't be allocated (in which case, <see cref="P:Result"/>
        /// is updated to indicate the reason for failure).</returns>
        private OriginStream AllocateOriginStream(DynamicStreamingNode dynamicNode, Connection connection, Connection alternative)
        {
            OriginStream stream = null;
            // The destination node is needed to decide between joining an existing input and
            // allocating fresh.
            var node = GetNode(connection.ToTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            // A virtual connection has no physical input to join, so it goes straight to
            // allocation.
            if (!connection.IsVirtual)
            {
                var input = node.ExtractComponent(SignalSpecifier, connection, alternative);
                if (input != null)
                {
                    var slot = input.Rx.SlotNumber;
                    // This branch sets Result from the outcome of the join; a failed join on the
                    // dynamic node is a resource shortage, as a failed allocation below.
                    stream = dynamicNode.JoinMemory.CheckPath(LocalHostId, SignalSpecifier, connection, slot);
                    Result = stream != null ? Result.Ok : Result.InsufficientResources;
                    return stream;
                }
            }
            // A static destination can't receive a newly allocated stream.
            if (node is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }
            stream = dynamicNode.JoinMemory.ExtractComponent(LocalHostId, SignalSpecifier, connection);
            if (stream == null)
            {
                Result = Result.InsufficientResources;
                return null;
            }
            Result = Result.Ok;
            return stream;
        }
    }
}
