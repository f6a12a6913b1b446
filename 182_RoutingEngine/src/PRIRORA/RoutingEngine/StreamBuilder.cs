/*
 * Creates internal, origin and terminal stream objects for one target node and passes each one to
 * a StoreStream delegate supplied by the caller. That delegate's Result becomes the method's
 * result. Instances come only from the shared Factory, which injects the
 * GlobalStreamingResourceAllocator used to resolve protocols and reserve slots. Origin streams
 * bind the TX connection's source terminal and the path source, while terminal streams bind the RX
 * connection's destination terminal and the path destination.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

internal sealed class StreamBuilder
{
    #region Nested types

    /// <summary>
    /// Callback that stores a built stream; each Build method returns its Result unchanged.
    /// </summary>
    public delegate Result StoreStream(Stream stream);

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class Factory
    {
        private readonly GlobalStreamingResourceAllocator globalStreamingResourceAllocator;

        [ImportingConstructor]
        private Factory([Import] GlobalStreamingResourceAllocator globalStreamingResourceAllocator)
        {
            this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
        }

        /// <summary>
        /// targetNode is asserted here, while the private constructor asserts storeStream and the
        /// allocator, so every instance passes all three checks.
        /// </summary>
        public StreamBuilder Create(StreamingNode targetNode, StoreStream storeStream)
        {
            PriroraAssert.Assert(targetNode != null, "targetNode is null");
            return new StreamBuilder(targetNode, storeStream, globalStreamingResourceAllocator);
        }
    }

    #endregion

    private readonly StreamingNode                    targetNode;
    private readonly StoreStream                      storeStream;
    private readonly GlobalStreamingResourceAllocator globalStreamingResourceAllocator;

    private StreamBuilder(StreamingNode targetNode, StoreStream storeStream,
                          GlobalStreamingResourceAllocator globalStreamingResourceAllocator)
    {
        PriroraAssert.Assert(storeStream != null, "storeStream is null");
        PriroraAssert.Assert(globalStreamingResourceAllocator != null, "globalStreamingResourceAllocator is null");

        this.targetNode                       = targetNode;
        this.storeStream                      = storeStream;
        this.globalStreamingResourceAllocator = globalStreamingResourceAllocator;
    }

    public Result BuildInternalStream(HostID localId, Path path, out InternalStream? internalStream)
    {
        PriroraAssert.Assert(path != null, "path is null");

        // The internal stream records both the caller's local host and the target node's own
        // LocalID, together with the path's signal, source and destination.
        internalStream = new InternalStream(localId, targetNode.LocalID, path.Signal,
                                            path.Source,
                                            path.Destination);
        return storeStream(internalStream);
    }

    public Result BuildOriginStream(HostID localId, Path path,
                                    Connection txConnection, short slot,
                                    IStreamsIn? streamToFeed, out OriginStream originStream)
    {
        PriroraAssert.Assert(path != null, "path is null");
        PriroraAssert.Assert(txConnection != null, "txConnection is null");

        // GetProtocol throws ArgumentException when the TX connection's classification has no
        // known protocol, so no stream reaches storeStream in that case.
        var protocol  = globalStreamingResourceAllocator.GetProtocol(txConnection);
        var specifier = new TerminalSpecifier(txConnection.FromTerminal, slot, protocol,
                                              path.Source);
        // streamToFeed may be null; AllocateOriginStream passes null, while callers that know the
        // downstream receiving stream pass it here.
        originStream = new OriginStream(localId, path.Signal, specifier, path.Destination)
                       {StreamToFeed = streamToFeed};

        return storeStream(originStream);
    }

    public Result AllocateOriginStream(HostID localId, Path path,
                                       Connection txConnection, out OriginStream? originStream)
    {
        PriroraAssert.Assert(path != null, "path is null");
        PriroraAssert.Assert(txConnection != null, "txConnection is null");

        // allocate new slot
        var specification = new StreamingResourceSpecification(targetNode, path.Signal, txConnection);
        // The slot reserved by the allocator is read back from specification.Slot and passed to
        // BuildOriginStream. On failure, storeStream is never called, originStream becomes null
        // and InsufficientSourceResources is returned.
        if (globalStreamingResourceAllocator.AllocateForOriginStream(specification, path.Source))
            return BuildOriginStream(localId, path, txConnection, specification.Slot, null, out originStream);

        originStream = null;

        // source device cannot write anymore data
        return Result.InsufficientSourceResources;
    }

    public Result BuildTerminalStream(HostID localId, Path path,
                                      Connection rxConnection, short slot,
                                      out TerminalStream? terminalStream)
    {
        PriroraAssert.Assert(path != null, "path is null");
        PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

        // The same protocol lookup as for origin streams, but on the RX connection, so an unknown
        // classification throws here too.
        var protocol  = globalStreamingResourceAllocator.GetProtocol(rxConnection);
        var specifier = new TerminalSpecifier(rxConnection.ToTerminal, slot, protocol,
                                              path.Destination);
        terminalStream = new TerminalStream(localId, path.Signal, specifier, path.Source);

        // try to stream it
        return storeStream(terminalStream);
    }
}
