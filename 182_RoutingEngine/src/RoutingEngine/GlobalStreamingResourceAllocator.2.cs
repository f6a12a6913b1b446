/*
 * Picks a communications protocol for a connection by its classification title and passes
 * allocation requests to the resource allocator registered for that protocol. It is a shared MEF
 * export: the allocator registry is imported, while the protocol registry comes from a Singleton.
 * Both allocation methods choose the protocol from the specification's TxConnection.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// 	Ensures availability of resources for (system-global) routes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GlobalStreamingResourceAllocator
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

        [ImportingConstructor]
        private GlobalStreamingResourceAllocator([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
            this.allocatorRegistry = allocatorRegistry;
        }

        public CommunicationsProtocol GetProtocol(Connection connection)
        {
            PriroraAssert.Assert(connection != null);
            // Lookup is by classification title, so classifications with the same title resolve to
            // the same protocol.
            var protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
            if (protocol == null)
            {
                // A missing protocol throws, while a missing allocator in the methods below only
                // yields false, so callers of either allocation method can also get this
                // ArgumentException.
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }
            return protocol;
        }

        public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address source)
        {
            PriroraAssert.Assert(specification != null);
            var protocol = GetProtocol(specification.TxConnection);
            var allocator = allocatorRegistry.GetResourceAllocator(protocol);
            // Returns false without calling anything when no allocator is registered for the
            // protocol.
            return allocator != null && allocator.AllocateForOriginStream(specification, source);
        }

        public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut feedingStream, Connection connection)
        {
            PriroraAssert.Assert(specification != null);
            PriroraAssert.Assert(feedingStream != null);
            var protocol = GetProtocol(specification.TxConnection);
            var allocator = allocatorRegistry.GetResourceAllocator(protocol);
            // Only the specification and the feeding stream are passed on to the protocol's
            // allocator.
            return allocator != null && allocator.AllocateForThroughStream(specification, feedingStream);
        }
    }
}
