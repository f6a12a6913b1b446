/*
 * Applies a state change to a stream by passing it to the streamer that the signal-type registry
 * holds for it. CheckComponent sends InternalStream instances down the internal path, which
 * filters by signal before the lookup. All other streams go down the external path, which looks up
 * by signal and receive terminal. When no streamer is found, the result is Result.NotSupported.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubDictionaryDriveConverter
    {
        [ImportingConstructor]
        private StubDictionaryDriveConverter(SignalTypeStreamerRegistry signalStreamerRegistry)
        {
            this.signalTypeStreamerRegistry = signalStreamerRegistry;
        }

        private static readonly SeverityTraceSource Trace = StreamingNode.Trace;

        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;

        public Result CheckComponent(StateChange stateChange, Stream stream)
        {
            PriroraAssert.Assert(stream != null, @"stream != null");

            Trace.TraceEvent(TraceEventType.Verbose, 0, @"ChangeStateOfStream({0}, {1})", stateChange, stream);

            var internalStream = stream as InternalStream;
            return internalStream != null
                ? ConfigureInternalStream(stateChange, internalStream)
                : ConfigureExternalStream(stateChange, stream);
        }

        private Result ConfigureInternalStream(StateChange stateChange, InternalStream internalStream)
        {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");
            // Ethernet, UartDs, DeviceData and Anc fall through to the streamer lookup. Mpeg
            // succeeds at once without consulting any streamer, and Spi, UartD and every other
            // signal are refused.
            switch (internalStream.Signal)
            {
                case Signals.Ethernet:
                case Signals.UartDs:
                case Signals.DeviceData:
                case Signals.Anc:
                    break;
                case Signals.Mpeg:
                    return Result.Ok;
                case Signals.Spi:
                case Signals.UartD:
                default:
                    return Result.NotSupported;
            }

            bool isHost;
            // The host flag returned by the lookup is not used here.
            var streamer = signalTypeStreamerRegistry.GetInternalSignalStreamer(internalStream, out isHost);
            return streamer != null
                ? streamer.ConfigureInternal(stateChange, internalStream)
                : Result.NotSupported;
        }

        private Result ConfigureExternalStream(StateChange stateChange, Stream stream)
        {
            PriroraAssert.Assert(stream != null, "externalStream != null");
            // A stream that is not an IStreamsIn has nothing configured and reports Ok; otherwise
            // the lookup uses the receive side's terminal.
            if (!(stream is IStreamsIn inStream))
                return Result.Ok;
            var signal = stream.Signal;
            var sigStreamer = signalTypeStreamerRegistry.GetExternalSignalStreamer(signal, inStream.Rx.Terminal);
            return sigStreamer == null
                ? Result.NotSupported
                : sigStreamer.ConfigureExternalStream(stateChange, inStream);
        }
    }
}
