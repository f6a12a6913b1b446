/*
 * Applies a state change to one stream by handing it to the signal-type streamer that the registry
 * finds for it. Internal streams are sorted by signal: data needs no work, command, event and Xio
 * signals go to the registry's internal streamer, and any other signal is NotSupported. External
 * streams are configured only when they stream in, using the streamer for their signal and
 * receiving terminal.
 */
namespace PRIRORA.RoutingEngine {
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class TeltanexStackConditionSet {
        private readonly SignalTypeStreamerRegistry registry;

        private static readonly SeverityTraceSource Tracer = StreamingNode.Trace;

        /// <summary>
        /// The composition container builds this as a single shared instance and imports the
        /// registry.
        /// </summary>
        [ImportingConstructor]
        private TeltanexStackConditionSet(SignalTypeStreamerRegistry registry) {
            this.registry = registry;
        }

        /// <summary>
        ///     Return Ok on success. Otherwise, return the relevant error value.
        /// </summary>
        public Result DeleteStore(StateChange wrapperLength, Stream wrapperAvailable) {
            PriroraAssert.Assert(wrapperAvailable != null, "stream != null");

            ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", wrapperLength, wrapperAvailable);

            // Any stream that is not an InternalStream, whatever its type, goes to the external
            // path.
            if (!(wrapperAvailable is InternalStream internalStream)) {
                return ChangeExternalStream(wrapperLength, wrapperAvailable);
            }

            return ChangeInternalStream(wrapperLength, internalStream);
        }

        private Result ChangeInternalStream(StateChange change, InternalStream stream) {
            PriroraAssert.Assert(stream != null, "internalStream != null");

            switch (stream.Signal) {
                case Signals.Data:
                    return Result.Ok;
                case Signals.Command:
                case Signals.Event:
                case Signals.Xio:
                    break;
                default:
                    return Result.NotSupported;
            }
            bool ignored;
            // A missing streamer, like an unlisted signal, yields NotSupported.
            IStreamsSignalTypes streamer = registry.GetInternalSignalStreamer(stream, out ignored);
            if (streamer != null) {
                return streamer.ConfigureInternal(change, stream);
            }
            return Result.NotSupported;
        }


        /// <summary>
        ///     Configures streams that stream in; any other stream needs no change.
        /// </summary>
        private Result ChangeExternalStream(StateChange change, Stream stream) {
            PriroraAssert.Assert(stream != null, "externalStream != null");

            if (!(stream is IStreamsIn streamsIn)) {
                // Streams that do not implement IStreamsIn report Ok without any streamer being
                // consulted.
                return Result.Ok;
            }

            Signals signal = stream.Signal;
            IStreamsSignalTypes streamer = registry.GetExternalSignalStreamer(signal, streamsIn.Rx.Terminal);
            // A null streamer gives NotSupported.
            return streamer?.ConfigureExternalStream(change, streamsIn) ?? Result.NotSupported;
        }
    }
}
