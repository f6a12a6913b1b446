/*
 * Builds streams for one target streaming node and passes each new stream to a caller-supplied
 * store delegate, returning whatever Result that delegate gives. The shared Factory is created
 * through composition, receives the global resource allocator, and binds it together with a target
 * node and store delegate into a builder. Origin and terminal streams take their protocol from the
 * allocator based on the connection. An origin stream can also be allocated on the fly, in which
 * case the allocator picks the slot.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DynamicStreamBuilder
    {
        private readonly StreamingNode targetNode;
        private readonly StreamStore storeStream;
        private readonly GlobalStreamingResourceAllocator globalStreamingResourceAllocator;

        /// <summary>
        /// Callers are expected to go through Factory.Create, which asserts that targetNode is not
        /// null. This constructor checks only the delegate and the allocator.
        /// </summary>
        private DynamicStreamBuilder(StreamingNode targetNode, StreamStore storeStream, GlobalStreamingResourceAllocator globalStreamingResourceAllocator)
        {
            PriroraAssert.Assert(storeStream != null, "storeStream is null");
            PriroraAssert.Assert(globalStreamingResourceAllocator != null, "globalStreamingResourceAllocator is null");

            this.targetNode = targetNode;
            this.storeStream = storeStream;
            this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
        }


        public Result BuildInternalStream(HostID localId, Path path, out InternalStream internalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");

            // The out value is set before storing, so the caller gets the stream even when the
            // store delegate returns a failure.
            internalStream = new InternalStream(localId, targetNode.LocalID, path.Signal, path.Source, path.Destination);

            return storeStream(internalStream);
        }

        public Result BuildOriginStream(HostID localId, Path path, Connection txConnection, short slot, IStreamsIn streamToFeed, out OriginStream originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            // GetProtocol throws ArgumentException when the connection's classification has no
            // registered protocol, and this call does not catch it.
            CommunicationsProtocol protocol = globalStreamingResourceAllocator.GetProtocol(txConnection);
            // An origin stream leaves through the from-terminal of the transmitting connection and
            // uses the caller's slot.
            TerminalSpecifier specifier = new TerminalSpecifier(txConnection.FromTerminal, slot, protocol, path.Source);
            originStream = new OriginStream(localId, path.Signal, specifier, path.Destination) {StreamToFeed = streamToFeed};

            return storeStream(originStream);
        }

        public Result AllocateOriginStream(HostID localId, Path path, Connection txConnection, out OriginStream originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            StreamingResourceSpecification specification = new StreamingResourceSpecification(targetNode, path.Signal, txConnection);
            // On success the allocator has filled specification.Slot, which is then passed on as
            // the slot. On failure no stream is built, and the out value is null.
            if (globalStreamingResourceAllocator.AllocateForOriginStream(specification, path.Source))
            {
                // Streams allocated on the fly have no stream to feed, so null is passed.
                return BuildOriginStream(localId, path, txConnection, specification.Slot, null, out originStream);
            }

            originStream = null;
            return Result.InsufficientSourceResources;
        }

        public Result BuildTerminalStream(HostID localId, Path path, Connection rxConnection, short slot, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

            CommunicationsProtocol protocol = globalStreamingResourceAllocator.GetProtocol(rxConnection);
            // A terminal stream is received on the to-terminal of the receiving connection and is
            // tagged with the path destination.
            TerminalSpecifier specifier = new TerminalSpecifier(rxConnection.ToTerminal, slot, protocol, path.Destination);
            terminalStream = new TerminalStream(localId, path.Signal, specifier, path.Source);

            return storeStream(terminalStream);
        }

        /// <summary>
        /// The delegate decides where a built stream is recorded, and its Result becomes the result
        /// of every Build method.
        /// </summary>
        public delegate Result StreamStore(Stream stream);

        /// <summary>
        /// A single Factory instance is shared, so all builders use the same global resource
        /// allocator.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        public class Factory
        {
            private readonly GlobalStreamingResourceAllocator globalStreamingResourceAllocator;

            [ImportingConstructor]
            private Factory([Import] GlobalStreamingResourceAllocator globalStreamingResourceAllocator)
            {
                this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
            }

            public DynamicStreamBuilder Create(StreamingNode targetNode, StreamStore storeStream)
            {
                PriroraAssert.Assert(targetNode != null, "targetNode is null");
                return new DynamicStreamBuilder(targetNode, storeStream, globalStreamingResourceAllocator);
            }
        }
    }
}
