/*
 * Passes a state change for a stream to the matching signal streamer, which is looked up in a
 * shared registry imported through MEF. Internal streams are dispatched by their signal, and
 * external streams by signal and receiving terminal. The streamer's Result is returned unchanged,
 * and a missing streamer yields NotSupported.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    // Stateless
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivityScopeGroupAttribute
    {
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        [ImportingConstructor]
        private ActivityScopeGroupAttribute(SignalTypeStreamerRegistry registry)
        {
            this.streamerRegistry = registry;
        }

        private static readonly SeverityTraceSource trace = StreamingNode.Trace;

        public Result AttachConnection(StateChange change, Stream stream)
        {
            ((TraceSource)trace).TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", change, stream);

            if (!(stream is InternalStream internalStream))
                return this.ConfigureExternal(change, stream);
            return this.ConfigureInternal(change, internalStream);
        }

        private Result ConfigureInternal(StateChange change, InternalStream stream)
        {
            switch (stream.Signal)
            {
                // Status streams need no configuration and always succeed. Only the three signals
                // below go to a registry streamer, and every other signal is NotSupported.
                case Signals.Status:
                    return Result.Ok;
                case Signals.Active:
                case Signals.ActiveTile:
                case Signals.HeatMap:
                    {
                        var streamer = this.streamerRegistry.GetInternalSignalStreamer(stream, out var _);
                        if (streamer != null) return streamer.ConfigureInternal(change, stream);
                        return Result.NotSupported;
                    }
            }
            return Result.NotSupported;
        }

        private Result ConfigureExternal(StateChange change, Stream stream)
        {
            // External streams that are not incoming are treated as already configured and report
            // Ok without any registry lookup.
            if (!(stream is IStreamsIn incoming)) return Result.Ok;
            var signal = stream.Signal;
            var streamer = this.streamerRegistry.GetExternalSignalStreamer(signal, incoming.Rx.Terminal);
            if (streamer == null) return Result.NotSupported;
            return streamer.ConfigureExternalStream(change, incoming);
        }
    }
}
