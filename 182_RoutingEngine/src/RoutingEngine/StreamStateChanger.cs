/*
 * Applies a state change to a stream by choosing a signal-type streamer from the registry and
 * letting it configure the stream. Internal streams are routed by their signal, and external
 * streams by signal and receiving terminal. The outcome is Ok when nothing needs to be done and
 * NotSupported when no streamer applies. A single shared instance is exported through composition
 * and receives the registry in its constructor.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamStateChanger
    {
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        [ImportingConstructor]
        private StreamStateChanger(SignalTypeStreamerRegistry streamerRegistry)
        {
            this.streamerRegistry = streamerRegistry;
        }


        /// <summary>
        /// The trace source is shared with StreamingNode, so state-change messages appear in the
        /// same trace output as node messages.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = StreamingNode.Trace;

        public Result ChangeStateOfStream(StateChange stateChange, Stream stream)
        {
            PriroraAssert.Assert(stream != null, "stream != null");
            trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", stateChange, stream);

            // Internal streams are checked first, and every other stream type goes down the
            // external path.
            var internalStream = stream as InternalStream;

            if (internalStream != null)
            {
                return ChangeStateOfInternalStream(stateChange, internalStream);
            }

            return ChangeStateOfExternalStream(stateChange, stream);
        }

        private Result ChangeStateOfInternalStream(StateChange stateChange, InternalStream internalStream)
        {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");

            switch (internalStream.Signal)
            {
                // Audio internal streams return Ok without contacting any streamer.
                case Signals.AudioInternal:
                    {
                        // We do not need to inform the adapter of these internal streams.
                        return Result.Ok;
                    }
                case Signals.VideoInternal:
                case Signals.DataInternal:
                case Signals.UserInternal:
                    {
                        // The registry's second output is not needed here, so it is discarded.
                        IStreamsSignalTypes streamer = streamerRegistry.GetInternalSignalStreamer(internalStream, out _);

                        // If no streamer is registered for this internal signal, the result is
                        // NotSupported rather than an error.
                        return streamer != null ? streamer.ConfigureInternal(stateChange, internalStream) : Result.NotSupported;
                    }

                // Any other signal, including external ones wrongly typed as internal streams,
                // gives NotSupported.
                default:
                    {
                        // Signal that for this stream no operation is supported.
                        return Result.NotSupported;
                    }
            }
        }

        private Result ChangeStateOfExternalStream(StateChange stateChange, Stream externalStream)
        {
            PriroraAssert.Assert(externalStream != null, "externalStream != null");

            // Only streams that receive input are configured. Streams that only transmit return Ok
            // without any action.
            if (externalStream is IStreamsIn inputStream)
            {
                Signals signal = externalStream.Signal;

                // The streamer is chosen from both the signal and the receiving terminal, so the
                // same signal can be handled differently on different terminals.
                IStreamsSignalTypes streamer = streamerRegistry.GetExternalSignalStreamer(signal, inputStream.Rx.Terminal);

                return streamer != null ? streamer.ConfigureExternalStream(stateChange, inputStream) : Result.NotSupported;
            }

            return Result.Ok;
        }
    }
}
