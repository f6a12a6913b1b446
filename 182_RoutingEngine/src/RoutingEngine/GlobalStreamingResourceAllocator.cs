using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class GlobalStreamingResourceAllocator
    {
        private readonly CommunicationsProtocolRegistry protocolRegistry;
        private readonly StreamingResourceAllocatorRegistry allocatorRegistry;

        /// <summary>
        /// Shared MEF part; the protocol registry is taken from its singleton, while the allocator
        /// registry comes through composition.
        /// </summary>
        [ImportingConstructor]
        private GlobalStreamingResourceAllocator([Import] StreamingResourceAllocatorRegistry allocatorRegistry)
        {
            protocolRegistry = Singleton<CommunicationsProtocolRegistry>.Instance;
            this.allocatorRegistry = allocatorRegistry;
        }

        /// <summary>
        ///     Gets the communications protocol applicable to the specified connection.
        /// </summary>
        /// <param name="connection">The connection whose protocol is requested.</param>
        /// <returns>
        ///     The <see cref="CommunicationsProtocol" /> that applies to the specified connection.
        /// </returns>
        /// <exception cref="ArgumentException">
        ///     <paramref name="connection" /> specifies a type of <see cref="Connection" /> that is
        ///     not supported by the current unit configuration; as the protocol cannot be determined, no
        ///     resources will be allocated for the connection.
        /// </exception>
        public CommunicationsProtocol GetProtocol(Connection connection)
        {
            PriroraAssert.Assert(connection != null);

            // The protocol is looked up by the connection classification title.
            CommunicationsProtocol protocol = protocolRegistry.GetProtocol(connection.Classification.Title);
            if (protocol == null)
            {
                // Throws rather than returning null, so the allocation methods also throw for an
                // unknown classification.
                throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
            }

            return protocol;
        }


        /// <summary>
        ///     Allocates resources for an <see cref="OriginStream" /> on-the-fly from the supplied source.
        /// </summary>
        /// <param name="specification">The resource specification.</param>
        /// <param name="source">
        ///     The address of the source whose resources must be used to send out the multimedia data; should be
        ///     null if the data is to be locally sourced.
        /// </param>
        /// <returns>
        ///     true if resources were assigned to the specified stream; false otherwise. If the function fails, the device and
        ///     slot number values of the <paramref name="specification" /> should be considered undefined.
        /// </returns>
        public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address source)
        {
            PriroraAssert.Assert(specification != null);

            // The protocol of the transmit connection picks the allocator; a protocol without an
            // allocator yields false rather than an exception.
            CommunicationsProtocol protocol = GetProtocol(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForOriginStream(specification, source);
        }

        /// <summary>
        ///     Allocates resources for a <see cref="ThroughStream" /> on-the-fly for the supplied input stream.
        /// </summary>
        /// <param name="specification">The resource specification.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="connection">The connection over which the multimedia data is sent out.</param>
        /// <returns>
        ///     true if resources were assigned to the specified stream; false otherwise.
        /// </returns>
        public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut inputStream, Connection connection)
        {
            PriroraAssert.Assert(specification != null);
            PriroraAssert.Assert(inputStream != null);

            // The connection argument is not used; the allocator is selected from the
            // specification's transmit connection.
            CommunicationsProtocol protocol = GetProtocol(specification.TxConnection);
            IAllocatesStreamingResources allocator = allocatorRegistry.GetResourceAllocator(protocol);
            return allocator != null && allocator.AllocateForThroughStream(specification, inputStream);
        }
    }
}
