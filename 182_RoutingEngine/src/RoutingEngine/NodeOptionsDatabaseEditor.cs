namespace PRIRORA.RoutingEngine
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Routing engine specific helper that looks up the communications protocol of a connection and asks the matching streaming
    /// resource allocator to allocate resources for origination and through streams. It is a singleton object (a true one rather
    /// than a glue one) configured to be instantiated through MEF.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NodeOptionsDatabaseEditor
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

        [ImportingConstructor]
        private NodeOptionsDatabaseEditor([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
            this.allocatorRegistry = allocatorRegistry;
        }

        public CommunicationsProtocol EnableQueue(Connection connection)
        {
            PriroraAssert.Assert(connection != null);
            // The protocol is looked up by the connection classification's title.
            CommunicationsProtocol protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
            if (protocol == null)
            {
                // An unknown classification throws instead of returning null, so allocation never
                // runs without a protocol.
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }
            return protocol;
        }

        public bool InsertXmlFile(StreamingResourceSpecification specification, Address address)
        {
            PriroraAssert.Assert(specification != null);
            CommunicationsProtocol protocol = EnableQueue(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            // A protocol with no registered allocator reports false instead of throwing.
            return allocator != null && allocator.AllocateForOriginStream(specification, address);
        }

        public bool BatchBuildMemory(StreamingResourceSpecification specification, IStreamsOut upstream, Connection connection)
        {
            PriroraAssert.Assert(specification != null);
            PriroraAssert.Assert(upstream != null);
            // The protocol comes from the transmit connection of the specification, not from the
            // connection argument.
            CommunicationsProtocol protocol = EnableQueue(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForThroughStream(specification, upstream);
        }
    }
}
