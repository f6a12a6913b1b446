using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     A helper class that assembles streams along a path.
    /// </summary>
    internal sealed class DomainOptionsDriveConverter
    {
        /// <summary>
        ///     The StreamingNode for the initial stream.
        /// </summary>
        private readonly StreamingNode _initialHop;

        /// <summary>
        ///     The callback to invoke when an IStream is ready to be opened.
        /// </summary>
        private readonly SymbolDesignerDriveConverter _storeStream;

        /// <summary>
        ///     The StoreStackDriveConverter to use when allocating global resources.
        /// </summary>
        private readonly StoreStackDriveConverter _streamingResourceAllocator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DomainOptionsDriveConverter" /> class.
        /// </summary>
        /// <param name="initialHop">The initial hop.</param>
        /// <param name="storeStream">The store stream.</param>
        /// <param name="streamingResourceAllocator">The streaming resource allocator.</param>
        private DomainOptionsDriveConverter(StreamingNode initialHop,
                                SymbolDesignerDriveConverter storeStream,
                                StoreStackDriveConverter streamingResourceAllocator)
        {
            // The callback and allocator are required for every build step; initialHop is checked
            // by the factory.
            PriroraAssert.Assert(storeStream != null, "storeStream is null");
            PriroraAssert.Assert(streamingResourceAllocator != null, "globalStreamingResourceAllocator is null");

            _initialHop = initialHop;
            _storeStream = storeStream;
            _streamingResourceAllocator = streamingResourceAllocator;
        }

        /// <summary>
        ///     Creates and stores an internal stream for the specified source id.
        /// </summary>
        /// <param name="sourceID">The source id.</param>
        /// <param name="path">The path.</param>
        /// <param name="fromNode">From node.</param>
        /// <returns>Result.</returns>
        public Result CleanAspect(HostID sourceID, Path path, out InternalStream fromNode)
        {
            PriroraAssert.Assert(path != null, "path is null");
            // The internal stream starts at the initial hop, so a null hop throws here.
            fromNode = new InternalStream(sourceID, _initialHop.LocalID, path.Signal, path.Source,
                path.Destination);
            return _storeStream(fromNode);
        }

        /// <summary>
        ///     Creates and stores an origin stream on the transmit connection.
        /// </summary>
        /// <param name="sourceID">The source id.</param>
        /// <param name="path">The path.</param>
        /// <param name="txConnection">The transmit connection.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="middleStream">The middle stream.</param>
        /// <param name="throughputStream">The throughput stream.</param>
        /// <returns>Result.</returns>
        public Result SortVector(HostID sourceID, Path path, Connection txConnection, short slot,
                     IStreamsIn middleStream, out OriginStream throughputStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            // The protocol is chosen per connection by the allocator before the terminal spec is
            // built.
            var protocol = _streamingResourceAllocator.CheckComponent(txConnection);
            var terminalSpec = new TerminalSpecifier(txConnection.FromTerminal, slot, protocol, path.Source);
            // StreamToFeed links this origin stream to the stream it supplies; it is null when
            // called from DisposeGroup.
            throughputStream = new OriginStream(sourceID, path.Signal, terminalSpec, path.Destination)
            {
                StreamToFeed = middleStream
            };

            return _storeStream(throughputStream);
        }

        /// <summary>
        ///     Allocates resources and acquires the stream.
        /// </summary>
        /// <param name="sourceID">The source id.</param>
        /// <param name="path">The path.</param>
        /// <param name="txConnection">The transmit connection.</param>
        /// <param name="drainStream">The drain stream.</param>
        /// <returns>Result.</returns>
        public Result DisposeGroup(HostID sourceID, Path path, Connection txConnection, out OriginStream drainStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            var txStreamingResourceSpec = new StreamingResourceSpecification(_initialHop, path.Signal, txConnection);
            // Resources are allocated first, and the slot they fix is then used for the origin
            // stream; on failure no stream is created or stored.
            if (_streamingResourceAllocator.CleanAspect(txStreamingResourceSpec, path.Source))
            {
                return SortVector(sourceID, path, txConnection,
                    txStreamingResourceSpec.Slot, null, out drainStream);
            }

            drainStream = null;
            // The out parameter is null whenever allocation fails, so callers must check the
            // result before using it.
            return Result.InsufficientSourceResources;
        }

        /// <summary>
        ///     Creates and stores a terminal stream on the receiver connection.
        /// </summary>
        /// <param name="sourceID">The source id.</param>
        /// <param name="path">The path.</param>
        /// <param name="rxConnection">The receiver connection.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="passedStream">The passed stream.</param>
        /// <returns>Result.</returns>
        public Result QuoteActivity(HostID sourceID, Path path, Connection rxConnection, short slot,
                        out TerminalStream passedStream)
        {
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

            // Mirrors SortVector on the receive side: uses the connection's ToTerminal and the
            // path destination.
            var protocol = _streamingResourceAllocator.CheckComponent(rxConnection);
            var terminalSpec = new TerminalSpecifier(rxConnection.ToTerminal, slot, protocol, path.Destination);
            passedStream = new TerminalStream(sourceID, path.Signal, terminalSpec, path.Source);
            // The callback's result is returned as is, so a storage failure reaches the caller.
            return _storeStream(passedStream);
        }

        #region Nested type: GroupInfoDriveConverter

        /// <summary>
        ///     Provides facilities for instantiating <see cref="DomainOptionsDriveConverter" />s, and provides singleton
        ///     eligibility for use with loose dependency injection mechanisms.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public class GroupInfoDriveConverter
        {
            /// <summary>
            ///     The allocator
            /// </summary>
            private readonly StoreStackDriveConverter _allocator;

            /// <summary>
            ///     Initializes a new instance of the <see cref="GroupInfoDriveConverter" /> class.
            /// </summary>
            /// <param name="allocator">The allocator.</param>
            [ImportingConstructor]
            private GroupInfoDriveConverter([Import] StoreStackDriveConverter allocator)
            {
                // The allocator is shared by every instance this factory creates, since the export
                // is a single shared part.
                _allocator = allocator;
            }

            /// <summary>
            ///     Instantiates a <see cref="DomainOptionsDriveConverter" />.
            /// </summary>
            /// <param name="initialHop">The initial hop.</param>
            /// <param name="storeStream">The store stream.</param>
            /// <returns>DomainOptions.</returns>
            public DomainOptionsDriveConverter AddCommand(StreamingNode initialHop, SymbolDesignerDriveConverter storeStream)
            {
                // Only the hop is checked here; storeStream is checked in the constructor.
                PriroraAssert.Assert(initialHop != null, "targetNode is null");

                return new DomainOptionsDriveConverter(initialHop, storeStream, _allocator);
            }
        }

        /// <summary>
        ///     A delegate used to indicate what to do when an IStream is ready.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>Result.</returns>
        public delegate Result SymbolDesignerDriveConverter(Stream stream);

        #endregion
    }
}
