namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>Provides access to protocol-specific routing implementations and the underlying software resources they use.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class StreamingResourceProvider
    {
        private readonly CommunicationsProtocolRegistry protocols;
        private readonly StreamingResourceAllocatorRegistry allocators;

        [ImportingConstructor]
        private StreamingResourceProvider([Import] CommunicationsProtocolRegistry protocols, [Import] StreamingResourceAllocatorRegistry allocators)
        {
            this.protocols = protocols;
            this.allocators = allocators;
        }

        /// <summary>Gets the communications protocol for the classification of the given connection.</summary>
        public CommunicationsProtocol GetProtocol(Connection connection)
        {
            // The protocol is looked up by the classification's title, so two classifications with
            // the same title resolve to the same protocol.
            var Prt = protocols.GetProtocol(connection.Classification.Title);
            if (Prt == null)
            {
                // A missing protocol throws, while a missing allocator only makes the Allocate
                // methods return false.
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", nameof(connection));
            }
            return Prt;
        }

        /// <summary>Allocates the streaming resources for an origin stream, using the allocator for the protocol of the transmitting connection.</summary>
        /// <returns>Whether streaming resources were allocated successfully or not.</returns>
        public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            var Prt = GetProtocol(specification.TxConnection);
            var allocator = allocators.GetResourceAllocator(Prt);
            // The protocol comes from the transmitting connection in the specification, not from
            // any other connection.
            return allocator != null && allocator.AllocateForOriginStream(specification, address);
        }

        /// <summary>Allocates the streaming resources for a through stream, using the allocator for the protocol of the transmitting connection.</summary>
        /// <returns>Whether streaming resources were allocated successfully or not.</returns>
        public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut output, Connection connection)
        {
            var Prt = GetProtocol(specification.TxConnection);
            var allocator = allocators.GetResourceAllocator(Prt);
            // The connection parameter isn't passed on; only the specification and the output
            // reach the allocator.
            return allocator != null && allocator.AllocateForThroughStream(specification, output);
        }
    }
}
