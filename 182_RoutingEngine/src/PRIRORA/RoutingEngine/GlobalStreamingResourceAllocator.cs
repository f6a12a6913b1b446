/*
 * Resolves the communications protocol for a connection from its classification title and passes
 * streaming resource allocation to the allocator registered for that protocol. It is exported as
 * one shared MEF part. The protocol registry comes from a global singleton, while the allocator
 * registry is injected. Both allocation methods take the protocol from the specification's
 * TxConnection. An unknown classification therefore throws ArgumentException instead of returning
 * false, and a protocol with no registered allocator returns false.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

[Export, PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class GlobalStreamingResourceAllocator
{
    private readonly CommunicationsProtocolRegistry                 protocolRegistry;
    private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

    [ImportingConstructor]
    private GlobalStreamingResourceAllocator([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
    {
        protocolRegistry       = Singleton<CommunicationsProtocolRegistry>.Instance;
        this.allocatorRegistry = allocatorRegistry;
    }

    public CommunicationsProtocol GetProtocol(Connection connection)
    {
        PriroraAssert.Assert(connection != null);

        // The lookup key is the connection classification's Title, so two classifications with the
        // same title map to the same protocol.
        var protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
        if (protocol == null)
            throw new ArgumentException(
                "Connection is of a classification for which there is no known protocol.",
                nameof(connection));

        return protocol;
    }

    public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address source)
    {
        PriroraAssert.Assert(specification != null);

        var protocol  = GetProtocol(specification.TxConnection);
        var allocator = allocatorRegistry.GetResourceAllocator(protocol);
        return allocator != null && allocator.AllocateForOriginStream(specification, source);
    }

    public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut feedingStream,
                                Connection connection)
    {
        PriroraAssert.Assert(specification != null);
        PriroraAssert.Assert(feedingStream != null);

        // As in AllocateForOriginStream, the protocol is taken from specification.TxConnection,
        // and the allocator is given only the specification and the feeding stream.
        var protocol  = GetProtocol(specification.TxConnection);
        var allocator = allocatorRegistry.GetResourceAllocator(protocol);
        return allocator != null && allocator.AllocateForThroughStream(specification, feedingStream);
    }
}
