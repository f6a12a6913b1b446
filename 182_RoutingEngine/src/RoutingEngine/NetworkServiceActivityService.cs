/*
 * Resolves the communications protocol for a connection from its classification title, then asks
 * the allocator registered for that protocol to reserve streaming resources for an origin or a
 * through stream. One shared instance is created by composition and receives both registries
 * through its constructor. Both allocation methods go through LoadActivity first, so an unknown
 * classification ends with an ArgumentException rather than false.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// Convenience helper routines for services that act on connections.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NetworkServiceActivityService
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

        #region Construction

        /// <summary>
        /// Composition calls this private constructor with both imported registries, which stay
        /// read-only for the life of the shared instance.
        /// </summary>
        [ImportingConstructor]
        // ReSharper disable once SuggestBaseTypeForParameterInConstructor
        private NetworkServiceActivityService([Import] CommunicationsProtocolRegistry protocolRegistry, [Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            this.protocolRegistry = protocolRegistry;
            this.allocatorRegistry = allocatorRegistry;
        }

        #endregion

        #region Methods

        public CommunicationsProtocol LoadActivity(Connection connection)
        {
            var protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
            // A null protocol is turned into an exception, so callers never get null back.
            if (protocol == null)
            {
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }
            return protocol;
        }

        public bool IncreaseAction(StreamingResourceSpecification specification, Address address)
        {
            // Obtain the communications protocol
            var protocol = LoadActivity(specification.TxConnection);

            // Obtain a streaming resource allocator for the protocol
            var strmAllocator = allocatorRegistry.GetResourceAllocator(protocol);
            // A protocol with no registered allocator yields false instead of an error; otherwise
            // the allocator decides.
            return strmAllocator != null && strmAllocator.AllocateForOriginStream(specification, address);
        }

        public bool CloseStub(StreamingResourceSpecification specification, IStreamsOut streamsOut, Connection connection)
        {
            // Obtain the communications protocol
            var protocol = LoadActivity(specification.TxConnection);

            // Obtain a streaming resource allocator for the protocol
            var strmAllocator = allocatorRegistry.GetResourceAllocator(protocol);
            return strmAllocator != null && strmAllocator.AllocateForThroughStream(specification, streamsOut);
        }
        #endregion

    }
}
