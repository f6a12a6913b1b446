/*
 * Resolves a connection's communications protocol and asks the matching streaming resource
 * allocator to allocate for an origin or a through stream. CheckComponent looks up the protocol by
 * the connection classification's title and throws ArgumentException when none is registered.
 * CleanAspect and SortVector both resolve the allocator from the spec's TxConnection and return
 * false when no allocator is registered. MEF creates one shared instance.
 */
#region Namespace Imports

using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine {

    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class StoreStackDriveConverter {

        private readonly CommunicationsProtocolRegistry m_protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry m_resourceAllocatorRegistry;

        [ImportingConstructor]
        private StoreStackDriveConverter(
            [Import] StreamingResourceAllocatorRegistry resourceAllocatorRegistry ) {
            // The protocol registry comes from the process-wide Singleton; only the allocator
            // registry is imported through MEF.
            m_protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
            m_resourceAllocatorRegistry = resourceAllocatorRegistry;
        }

        public CommunicationsProtocol CheckComponent( Connection connection ) {
            PriroraAssert.Assert( connection != null );

            CommunicationsProtocol protocol = m_protocolRegistry.GetProtocol( connection.Classification.Title );

            // An unknown classification throws instead of returning null, so CleanAspect and
            // SortVector raise an exception in that case rather than returning false.
            if ( protocol == null ) {
                throw new ArgumentException(
                    "Connection is of a classification for which there is no known protocol.",
                    "connection" );
            }

            return protocol;
        }

     public bool CleanAspect( StreamingResourceSpecification spec, Address address )
        {
            PriroraAssert.Assert(spec != null);

            CommunicationsProtocol commsProtocol = CheckComponent( spec.TxConnection );
            IAllocatesStreamingResources allocator = m_resourceAllocatorRegistry.GetResourceAllocator(commsProtocol );

            // Short-circuits, so a missing allocator yields false without any allocation attempt.
            return allocator != null && allocator.AllocateForOriginStream( spec, address );
        }

        public bool SortVector(
            StreamingResourceSpecification spec,
            IStreamsOut pipeline,
            Connection nextConnection) {
            PriroraAssert.Assert( spec != null );
            PriroraAssert.Assert( pipeline != null );

            CommunicationsProtocol commsProtocol = CheckComponent(spec.TxConnection);
            IAllocatesStreamingResources allocator = m_resourceAllocatorRegistry.GetResourceAllocator(commsProtocol);

            return allocator != null && allocator.AllocateForThroughStream(spec, pipeline);
        }
    }

}
