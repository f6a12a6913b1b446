/*
 * Builds InternalStream, OriginStream and TerminalStream objects for one target node and hands
 * each to a delegate supplied by the caller. The delegate's Result becomes the method's result.
 * Instances come from the nested shared MEF factory, which supplies the ConditionTypeActivityQueue
 * used for protocol lookup and resource allocation. JoinCommand allocates resources to obtain a
 * slot and then hands over to ConnectEmulator. ChangeVector and ConnectEmulator take their slot
 * from the caller.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // encapsulates the creation of InternalStreams and ExternalStreams
    internal sealed class StubResolverActivityQueue
    {
        // the node for which to create streams
        readonly StreamingNode targetNode;
        // the method to which to pass each created Stream
        readonly StubResolverActivityQueue.MethodStackActivityQueue storeStream;
        // for setting types of internal and external streams
        readonly ConditionTypeActivityQueue globalStreamingResourceAllocator;

        /// <summary>
        /// This constructor is private; in the code shown only the nested factory calls it. That
        /// factory asserts targetNode, while this constructor asserts the other two arguments.
        /// </summary>
        StubResolverActivityQueue (StreamingNode targetNode, StubResolverActivityQueue.MethodStackActivityQueue storeStream, ConditionTypeActivityQueue globalStreamingResourceAllocator)
        {
            PriroraAssert.Assert(storeStream != null, "storeStream is null");
            PriroraAssert.Assert(globalStreamingResourceAllocator != null, "globalStreamingResourceAllocator is null");

            this.targetNode = targetNode;
            this.storeStream = storeStream;
            this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
        }

        // creates an InternalStream for the specified source, destination and signalling
        public Result FreeCondition (HostID hostId, Path path, out InternalStream
            internalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");

            // The stream records hostId and the target node's LocalID, and copies signal, source
            // and destination from the path.
            internalStream = new InternalStream(hostId, targetNode.LocalID, path.Signal,
                path.Source, path.Destination);

            // The out value is assigned before the delegate runs, so the caller receives the
            // stream even when the delegate reports failure.
            return storeStream(internalStream);
        }

        // creates an ExternalStream for the specified source, txConnection etc
        public Result ConnectEmulator (HostID hostId, Path path, Connection txConnection,
                                    short slot, IStreamsIn streamToFeed, out OriginStream
                                        originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            // An unknown connection classification makes BuildAssistant throw ArgumentException,
            // so it leaves this method as an exception rather than as a Result.
            CommunicationsProtocol protocol = globalStreamingResourceAllocator.BuildAssistant (txConnection);
            // build terminal specification
            TerminalSpecifier terminal = new TerminalSpecifier(txConnection.FromTerminal,
                slot, protocol, path.Source);

            // StreamToFeed may be null. JoinCommand passes null because it has no incoming half
            // stream to feed.
            originStream = new OriginStream(hostId, path.Signal,
                terminal, path.Destination) {StreamToFeed = streamToFeed};

            return storeStream(originStream);
        }

        // creates an ExternalStream for the remaining parameters (having derived the slot
        // number from port allocation registers)
        public Result JoinCommand(HostID hostId, Path path, Connection txConnection,
            out OriginStream originStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            // After a successful allocation the slot is read back from this same specification
            // object, so it must be the one passed to the allocator.
            StreamingResourceSpecification specification = new StreamingResourceSpecification(targetNode,
                path.Signal, txConnection);

            // This is false when no allocator is registered for the connection's protocol, as well
            // as when the allocator itself refuses.
            bool allocated = globalStreamingResourceAllocator.FreeCondition(specification,
                path.Source);
            if (allocated)
            {
                // return to the other overload
                return ConnectEmulator(hostId, path, txConnection, specification.Slot, null,
                    out originStream);
            }

            // On failure nothing is passed to the delegate, and the caller gets a null stream with
            // InsufficientSourceResources.
            originStream = null;
            return Result.InsufficientSourceResources;
        }

        // creates a TerminalStream for the specified destination, rxConnection and slot
        public Result ChangeVector(HostID hostId, Path path, Connection rxConnection,
            short slot, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

            // This mirrors ConnectEmulator from the receiving side: the receiving terminal of
            // rxConnection and the path destination form the terminal, and the path source is the
            // far end.
            CommunicationsProtocol protocol = globalStreamingResourceAllocator.BuildAssistant (rxConnection);
            // build terminal specification
            TerminalSpecifier terminal = new TerminalSpecifier(rxConnection.ToTerminal,
                slot, protocol, path.Destination);

            terminalStream = new TerminalStream(hostId, path.Signal,
                terminal, path.Source);

            return storeStream(terminalStream);
        }

        #region Nested type: StubEventArgsActivityQueue

        /// <summary>
        /// MEF shares one factory. Each resolver it creates reuses the factory's single imported
        /// allocator.
        /// </summary>
        [Export]
        [PartCreationPolicy (CreationPolicy.Shared)]
        public class StubEventArgsActivityQueue
        {
            // provides allocators of streaming resources
            readonly ConditionTypeActivityQueue globalStreamingResourceAllocator;

            [ImportingConstructor]
            private StubEventArgsActivityQueue ([Import] ConditionTypeActivityQueue
                globalStreamingResourceAllocator)
            {
                this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
            }
            // obtains the StubResolver for the specified StreamingNode
            public StubResolverActivityQueue FindStore (StreamingNode targetNode, StubResolverActivityQueue.MethodStackActivityQueue storeStream)
            {
                // A null target node is rejected here because the resolver's constructor does not
                // check it.
                PriroraAssert.Assert (targetNode != null, "targetNode is null");

                // A new resolver is returned on every call; none is cached per node.
                return new StubResolverActivityQueue (targetNode, storeStream, globalStreamingResourceAllocator);
            }
        }

        #endregion

        /// <summary>
        /// The callback receives each newly built stream, and its Result is returned unchanged by
        /// the creating method.
        /// </summary>
        public delegate Result MethodStackActivityQueue (Stream stream);
    }
}
