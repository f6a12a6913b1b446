/*
 * Builds internal, origin and terminal streams for one streaming node along a path. Each new
 * stream is passed to a caller-supplied mutator, and the stream is returned only if the mutator
 * reports Ok; otherwise the result is null. The Factory gives every builder the shared allocation
 * context, which resolves protocols and allocates origin resources. AllocateAndBuildOriginStream
 * must allocate before building, because building needs the slot the allocator stores in the
 * request.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Route;
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class StreamBuilder
    {
        private readonly StreamingNode node;
        private readonly StreamMutator nextStreamMutator;
        private readonly StreamAllocationContext context;

        private StreamBuilder(StreamingNode node, StreamMutator nextStreamMutator, StreamAllocationContext context)
        {
            this.node = node;
            this.nextStreamMutator = nextStreamMutator;
            this.context = context;
        }
        /// <summary>
        /// Called on every stream the builder creates. Any result other than Result.Ok makes the
        /// build method return null.
        /// </summary>
        public delegate Result StreamMutator(Stream stream);

        public InternalStream BuildInternalStream(HostID originHostId, Path currentPath)
        {
            // Any exception, whether from constructing the stream or from the mutator, becomes
            // null here. The other build methods do not catch, so a protocol lookup failure in
            // them propagates as an ArgumentException.
            try
            {
                var newStream = new InternalStream(
                        originHostId,
                        this.node.LocalID,
                        currentPath.Signal,
                        currentPath.Source,
                        currentPath.Destination);

                return this.nextStreamMutator(newStream) == Result.Ok
                               ? newStream
                               : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public OriginStream BuildOriginStream(HostID originHostId, Path currentPath, Connection connection, Int16 originSlot)
        {
            var protocolType = this.context.GetProtocol(connection);
            // The origin end is the connection's From terminal with the given slot.
            // BuildTerminalStream uses the To terminal instead.
            var originTerminal = new TerminalSpecifier(connection.FromTerminal, originSlot, protocolType, currentPath.Source);

            var originStream = new OriginStream(originHostId, currentPath.Signal, originTerminal, currentPath.Destination);

            if (this.nextStreamMutator(originStream) != Result.Ok)
            {
                return null;
            }

            return originStream;
        }

        public OriginStream AllocateAndBuildOriginStream(HostID originHostId, Path currentPath, Connection connection)
        {
            var outboundRequest = new StreamingResourceSpecification(this.node, currentPath.Signal, connection);

            // Slot is read only after allocation returns true. If an allocator returns true
            // without setting Slot, the getter throws InvalidOperationException here.
            return this.context.AllocateOriginResources(outboundRequest, currentPath.Source)
                           ? this.BuildOriginStream(originHostId, currentPath, connection, outboundRequest.Slot)
                           : null;
        }

        public TerminalStream BuildTerminalStream(HostID originHostId, Path currentPath, Connection connection, Int16 destinationSlot)
        {
            CommunicationsProtocol protocolType = this.context.GetProtocol(connection);
            // The destination slot is supplied by the caller; this method performs no allocation.
            var terminal = new TerminalSpecifier(connection.ToTerminal, destinationSlot, protocolType, currentPath.Destination);
            var terminalStream = new TerminalStream(originHostId, currentPath.Signal, terminal, currentPath.Source);

            if (this.nextStreamMutator(terminalStream) != Result.Ok)
            {
                return null;
            }

            return terminalStream;
        }

        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        public class Factory
        {
            private readonly StreamAllocationContext allocationContext;

            [ImportingConstructor]
            private Factory([Import] StreamAllocationContext allocationContext)
            {
                this.allocationContext = allocationContext;
            }

            /// <summary>
            /// Each call returns a new builder bound to the given node and mutator. Only the
            /// factory itself is shared.
            /// </summary>
            public StreamBuilder Create(StreamingNode streamingNode, StreamMutator nextStreamMutator)
            {
                return new StreamBuilder(streamingNode, nextStreamMutator, this.allocationContext);
            }
        }
    }
}
