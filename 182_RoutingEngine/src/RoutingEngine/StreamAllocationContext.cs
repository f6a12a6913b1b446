/*
 * Shared service that maps a connection to its communications protocol through the connection's
 * classification title. It then finds the allocator registered for that protocol and hands origin
 * or through-stream resource allocation to that allocator. Both allocation methods take the
 * protocol from the request's Tx connection.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamAllocationContext
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry streamingResourceAllocatorRegistry;

        [ImportingConstructor]
        private StreamAllocationContext(
                [Import] CommunicationsProtocolRegistry protocolRegistry,
                [Import] StreamingResourceAllocatorRegistry streamingResourceAllocatorRegistry)
        {
            this.protocolRegistry = protocolRegistry;
            this.streamingResourceAllocatorRegistry = streamingResourceAllocatorRegistry;
        }

        public CommunicationsProtocol GetProtocol(Connection connection)
        {
            // The lookup is keyed by classification title. An unknown title is turned into an
            // ArgumentException, so callers of GetProtocol never receive null.
            var protocol = this.protocolRegistry.GetProtocol(connection.Classification.Title);
            if (protocol == null)
            {
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }

            return protocol;
        }

        public Boolean AllocateOriginResources(StreamingResourceSpecification request, Address newBase)
        {
            CommunicationsProtocol protocol = this.GetProtocol(request.TxConnection);
            IAllocatesStreamingResources allocator = this.streamingResourceAllocatorRegistry.GetResourceAllocator(protocol);

            // The && short-circuits, so a protocol with no registered allocator returns false
            // without any allocation attempt. After a true result, StreamBuilder reads
            // request.Slot, which throws unless the allocator has set it.
            return allocator != null
                    && allocator.AllocateForOriginStream(request, newBase);
        }

        public Boolean AllocateThroughResources(StreamingResourceSpecification request, IStreamsOut throughput, Connection connection)
        {
            // The protocol comes from the request's Tx connection, the same way as for origin
            // allocation.
            CommunicationsProtocol protocol = this.GetProtocol(request.TxConnection);
            IAllocatesStreamingResources allocator = this.streamingResourceAllocatorRegistry.GetResourceAllocator(protocol);

            return allocator != null
                    && allocator.AllocateForThroughStream(request, throughput);
        }
    }
}
