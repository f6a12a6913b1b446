/*
 * Finds the communications protocol for a connection by the title of its classification. It then
 * looks up the resource allocator registered for that protocol and hands origin-stream or
 * through-stream allocation to it. Both allocation paths pick the protocol from the
 * specification's transmit connection. The composition container creates one shared instance with
 * both registries injected.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConnectionQueueConditionInfo
    {
        /// <summary>
        /// The constructor is private, so instances come only from the composition container, which
        /// supplies the two registries.
        /// </summary>
        [ImportingConstructor]
        ConnectionQueueConditionInfo([Import] CommunicationsProtocolRegistry protocolRegistry, [Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            this.protocolRegistry = protocolRegistry;
            this.allocatorRegistry = allocatorRegistry;
        }

        /// <summary>
        /// Throws instead of returning null, so the allocation methods either get a protocol or
        /// pass the ArgumentException on to their caller.
        /// </summary>
        public CommunicationsProtocol GetProtocol(Connection connection)
        {
            CommunicationsProtocol protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
            if(protocol == null)
            {
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }

            return protocol;
        }

        public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            CommunicationsProtocol protocol = GetProtocol(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            // A protocol with no registered allocator reports false, the same as an allocator that
            // declines. The short-circuit keeps a null allocator from being called.
            return allocator != null && allocator.AllocateForOriginStream(specification, address);
        }

        public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut, Connection connection)
        {
            CommunicationsProtocol protocol = GetProtocol(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForThroughStream(specification, streamsOut);
        }

        readonly CommunicationsProtocolRegistry protocolRegistry;
        readonly StreamingResourceAllocatorRegistry allocatorRegistry;
    }
}
