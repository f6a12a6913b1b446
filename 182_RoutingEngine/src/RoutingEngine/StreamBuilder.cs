/*
 * Builds internal, origin and terminal stream objects for one node and registers each through the
 * store handler given at creation, returning that handler's Result. Protocols and slot allocation
 * come from the shared GlobalStreamingResourceAllocator. The constructor is private, so instances
 * come from the nested Factory, a shared MEF export that supplies the allocator.
 * AllocateOriginStream reserves a resource through the allocator first and then hands off to
 * CreateOriginStream.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Are required to be created on nodes of type <see cref="DynamicStreamingNode" />.
    /// </summary>
    internal sealed class StreamBuilder
    {
        /// <summary>
        /// Invoked with every stream a builder creates; its Result is returned unchanged, so a
        /// failed registration comes back as the create method's result even though the out stream
        /// has already been set.
        /// </summary>
        public delegate Result StoreStreamHandler(Stream stream);

        private readonly StreamingNode node;
        private readonly StoreStreamHandler storeStream;
        private readonly GlobalStreamingResourceAllocator globalAllocator;

        /// <summary>
        /// The node is not checked here; Factory.Create asserts it before calling.
        /// </summary>
        private StreamBuilder(StreamingNode node, StoreStreamHandler storeStream, GlobalStreamingResourceAllocator globalAllocator)
        {
            PriroraAssert.Assert(storeStream != null, "storeStream is null");
            PriroraAssert.Assert(globalAllocator != null, "globalStreamingResourceAllocator is null");
            this.node = node;
            this.storeStream = storeStream;
            this.globalAllocator = globalAllocator;
        }

        #region Public Methods

        /// <summary>
        /// Needs no connection or protocol lookup; the stream is tied to this node's LocalID and
        /// the path's signal, source and destination.
        /// </summary>
        public Result CreateInternalStream(HostID owner, Path path, out InternalStream internalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            // Allocate IN stream
            internalStream = new InternalStream(owner, node.LocalID, path.Signal, path.Source, path.Destination);
            // Register the stream
            return storeStream(internalStream);
        }

        /// <summary>
        /// The slot and the stream to feed are taken as given from the caller; only the protocol is
        /// looked up here.
        /// </summary>
        public Result CreateOriginStream(HostID owner, Path path, Connection txConnection, short slot, IStreamsIn streamToFeed, out OriginStream originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");
            // Obtain Communications Protocol
            CommunicationsProtocol protocol = globalAllocator.GetProtocol(txConnection);
            // Allocate OUT stream
            var specifier = new TerminalSpecifier(txConnection.FromTerminal, slot, protocol, path.Source);
            // StreamToFeed links this origin to the downstream stream; AllocateOriginStream passes
            // null here.
            originStream = new OriginStream(owner, path.Signal, specifier, path.Destination)
            {
                StreamToFeed = streamToFeed
            };
            return storeStream(originStream);
        }

        public Result AllocateOriginStream(HostID owner, Path path, Connection txConnection, out OriginStream originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");
            // Allocate OUT stream terminal slot
            var specification = new StreamingResourceSpecification(node, path.Signal, txConnection);
            // Allocate the resource
            if (globalAllocator.AllocateForOriginStream(specification, path.Source))
            {
                // The specification's Slot is read only after the allocator has succeeded.
                return CreateOriginStream(owner, path, txConnection, specification.Slot, null, out originStream);
            }
            // On failure nothing is created or stored.
            originStream = null;
            return Result.InsufficientSourceResources;
        }

        public Result CreateTerminalStream(HostID owner, Path path, Connection rxConnection, short slot, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            var protocol = globalAllocator.GetProtocol(rxConnection);
            // Mirrors the origin case: the receiving ToTerminal and the path's Destination take
            // the place of FromTerminal and Source.
            var specifier = new TerminalSpecifier(rxConnection.ToTerminal, slot, protocol, path.Destination);
            terminalStream = new TerminalStream(owner, path.Signal, specifier, path.Source);
            return storeStream(terminalStream);
        }

        #endregion

        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public class Factory
        {
            private readonly GlobalStreamingResourceAllocator globalAllocator;

            [ImportingConstructor]
            private Factory([Import] GlobalStreamingResourceAllocator globalAllocator)
            {
                this.globalAllocator = globalAllocator;
            }

            /// <summary>
            /// The storeStream null check happens in the StreamBuilder constructor rather than
            /// here.
            /// </summary>
            public StreamBuilder Create(StreamingNode targetNode, StoreStreamHandler storeStream)
            {
                PriroraAssert.Assert(targetNode != null, "targetNode is null");
                return new StreamBuilder(targetNode, storeStream, globalAllocator);
            }
        }
    }
}
