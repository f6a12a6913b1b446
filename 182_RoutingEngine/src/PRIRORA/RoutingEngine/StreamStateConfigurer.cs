/*
 * Applies a state change to a stream by passing it to the streamer registered for the stream's
 * signal. Internal streams are looked up by stream, and external streams by signal together with
 * their receive terminal. Streams with the None signal, and external streams that do not implement
 * IStreamsIn, succeed as no-ops with Ok. When no streamer matches, the result is NotSupported, and
 * otherwise the streamer's own Result is returned.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

/// <summary>Call back to stream state configurer.</summary>
[Export, PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class StreamStateConfigurer
{
    private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;
    /// <summary>
    /// Shares StreamingNode's trace source, so the verbose messages here appear alongside node
    /// tracing.
    /// </summary>
    private static readonly SeverityTraceSource trace = StreamingNode.Trace;

    [ImportingConstructor]
    private StreamStateConfigurer(SignalTypeStreamerRegistry signalTypeStreamerRegistry)
    {
        this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
    }

    public Result ChangeStateOfStream(StateChange stateChange, Stream stream)
    {
        PriroraAssert.Assert(stream != null, "stream != null");

        trace.TraceEvent(TraceEventType.Verbose, 0,
                         "ChangeStateOfStream({0}, {1})", stateChange, stream);

        // StateChange internal streams
        if (stream is InternalStream internalStream)
            return ChangeStateOfInternalStream(stateChange, internalStream);

        // StateChange external stream
        return ChangeStateOfExternalStream(stateChange, stream);
    }

    private Result ChangeStateOfInternalStream(StateChange stateChange, InternalStream internalStream)
    {
        PriroraAssert.Assert(internalStream != null, "internalStream != null");

        // None is a no-op success; every other signal goes to a registered streamer, and a signal
        // no streamer takes is not supported.
        switch (internalStream.Signal)
        {
            case Signals.None:
                return Result.Ok;
        }

        // The second output of the registry lookup is discarded, and only the presence of a
        // streamer decides the result.
        var streamer = signalTypeStreamerRegistry.GetInternalSignalStreamer(internalStream, out _);
        if (streamer != null) return streamer.ConfigureInternal(stateChange, internalStream);
        return Result.NotSupported;
    }

    private Result ChangeStateOfExternalStream(StateChange stateChange, Stream externalStream)
    {
        PriroraAssert.Assert(externalStream != null, "externalStream != null");

        // A stream without a receiving side has no Rx terminal to look a streamer up by, so it is
        // treated as needing nothing.
        if (externalStream is not IStreamsIn streamsIn) return Result.Ok;

        var signal   = externalStream.Signal;
        var streamer = signalTypeStreamerRegistry.GetExternalSignalStreamer(signal, streamsIn.Rx.Terminal);
        if (streamer == null) return Result.NotSupported;

        return streamer.ConfigureExternalStream(stateChange, streamsIn);
    }
}
