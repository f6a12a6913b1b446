/*
 * Applies a state change to a stream by handing it to the streamer registered for that stream's
 * kind. Internal streams are dispatched by signal type, with Logger streams accepted without
 * action. External streams are dispatched by signal and receiving terminal, and only incoming ones
 * need a streamer. NotSupported is returned whenever no streamer matches.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LineServiceMethodTree
    {
        /// <summary>
        /// Shares StreamingNode's trace source, so routing messages appear alongside the node's own
        /// trace output.
        /// </summary>
        private static readonly SeverityTraceSource trace = StreamingNode.Trace;
        private readonly SignalTypeStreamerRegistry _streamerRegistry;

        [ImportingConstructor]
        private LineServiceMethodTree(SignalTypeStreamerRegistry streamerRegistry)
        {
            _streamerRegistry = streamerRegistry;
        }

        public Result RebuildServer(StateChange change, Stream stream)
        {
            PriroraAssert.Assert(stream != null, "stream != null");

            trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", change, stream);

            // The runtime type alone chooses the path: InternalStream instances go to
            // CheckDatabase and everything else is treated as external.
            var internalStream = stream as InternalStream;

            if (internalStream == null)
            {
                return SelectDockingPane(change, stream);
            }

            return CheckDatabase(change, internalStream);
        }

        private Result CheckDatabase(StateChange change, InternalStream internalStream)
        {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");

            // Only Audio, VidTT and VidTN consult the registry. Logger always succeeds without a
            // streamer, and any other signal is NotSupported.
            switch (internalStream.Signal)
            {
                case Signals.Audio:
                case Signals.VidTT:
                case Signals.VidTN:
                    {
                        bool tryingForExternalOnly;
                        IStreamsSignalTypes inStreamer = _streamerRegistry.GetInternalSignalStreamer(internalStream, out tryingForExternalOnly);
                
                        if (inStreamer != null)
                        {
                            return inStreamer.ConfigureInternal(change, internalStream);
                        }

                        return Result.NotSupported;
                    }

                case Signals.Logger:                
                    return Result.Ok;

                default:
                    return Result.NotSupported;
            }
        }

        private Result SelectDockingPane(StateChange change, Stream externalStream)
        {
            PriroraAssert.Assert(externalStream != null, "externalStream != null");

            var externalInStream = externalStream as IStreamsIn;

            // External streams that do not receive (are not IStreamsIn) need no configuration and
            // report Ok.
            if (externalInStream == null)
            {
                return Result.Ok;
            }

            Signals streamedSignal = externalStream.Signal;
            // The streamer is chosen by both the signal and the receiving terminal, so the same
            // signal can be handled differently per terminal.
            IStreamsSignalTypes streamer = _streamerRegistry.GetExternalSignalStreamer(streamedSignal, externalInStream.Rx.Terminal);
            
            if (streamer == null)
            {
                return Result.NotSupported;
            }
            return streamer.ConfigureExternalStream(change, externalInStream);
        }
    }
}
