/*
 * Applies a state change to a stream by passing it to the signal-specific streamer found in the
 * shared SignalTypeStreamerRegistry. LoadActivity sends internal streams to ChangeStateOfInternal
 * and every other stream to ChangeStateOfExternal, tracing each call at Verbose level. In both
 * paths a missing streamer gives Result.NotSupported.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using Signals = PRIRORA.SolraLor.Signals;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class XmlFileDesignerActivityService
    {
        private readonly SignalTypeStreamerRegistry registry;

        [ImportingConstructor]
        private XmlFileDesignerActivityService(SignalTypeStreamerRegistry registry)
        {
            this.registry = registry;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = StreamingNode.Trace;

        public Result LoadActivity(StateChange state, Stream stream)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", state, stream);

            return stream is InternalStream internalStream ? this.ChangeStateOfInternal(state, internalStream) : ChangeStateOfExternal(state, stream);
        }

        private Result ChangeStateOfInternal(StateChange state, InternalStream internalStream)
        {
            // Only BusyToken, DnrToken and OnOff are looked up in the registry; Signals.None needs
            // no streamer and succeeds, and any other signal is unsupported.
            switch (internalStream.Signal)
            {
                case Signals.BusyToken:
                case Signals.DnrToken:
                case Signals.OnOff:
                    var streamer = this.registry.GetInternalSignalStreamer(internalStream, out var _);

                    return streamer?.ConfigureInternal(state, internalStream) ?? Result.NotSupported;

                case Signals.None:
                    return Result.Ok;

                default:
                    return Result.NotSupported;
            }
        }

        private Result ChangeStateOfExternal(StateChange state, Stream stream)
        {
            var externalStream = stream as IStreamsIn;
            // A stream that does not take input has nothing to configure here and counts as
            // success.
            if (externalStream == null)
            {
                return Result.Ok;
            }

            var sigSpec = stream.Signal;

            // The streamer is chosen by the stream's signal and by the terminal the stream
            // receives on.
            var streamer = this.registry.GetExternalSignalStreamer(sigSpec, externalStream.Rx.Terminal, out var external);

            return streamer?.ConfigureExternalStream(state, externalStream) ?? Result.NotSupported;
        }
    }
}
