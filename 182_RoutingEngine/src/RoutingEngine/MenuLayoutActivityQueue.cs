/*
 * Passes a state change for a stream to a signal-type streamer taken from the imported
 * SignalTypeStreamerRegistry. BuildAssistant splits on the stream's runtime type. An
 * InternalStream goes to ServeInternalStream, which chooses by signal. Any other stream goes to
 * ServeExternalStream, which needs an IStreamsIn and chooses by signal and receiving terminal.
 * Result.NotSupported means no streamer was found. MEF shares one instance.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // allocates stream buffers and streams services according to the service definitions
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class MenuLayoutActivityQueue
    {
        #region Fields

        // used for tracing (e.g. unsupported services)
        static readonly SeverityTraceSource trace = StreamingNode.Trace;

        // service definitions
        readonly SignalTypeStreamerRegistry signalTypeStreamers;

        #endregion

        #region Construction

        /// <summary>
        /// MEF builds the part through this private constructor and injects the shared registry.
        /// Nothing else can construct it.
        /// </summary>
        [ImportingConstructor]
        private MenuLayoutActivityQueue ([Import] SignalTypeStreamerRegistry
            signalTypeStreamers)
        {
            this.signalTypeStreamers = signalTypeStreamers;
        }


        #endregion

        #region Services
        // allocates stream buffers and streams services for the specified stream on the specified
        // node
        public Result BuildAssistant (StateChange stateChange, Stream
            stream)
        {
            PriroraAssert.Assert(stream != null, "stream != null");

            // Each call is traced at Verbose level with its state change and stream before
            // dispatch, so unsupported services can be matched to their request.
            trace.TraceEvent (TraceEventType.Verbose, 0,
                "ChangeStateOfStream({0}, {1})", stateChange, stream);

            // The cast alone decides the path: any stream that is not an InternalStream is served
            // as external. A null stream is caught only by the assertion above.
            InternalStream internalStream = stream as InternalStream;
            // serve an external stream
            if (internalStream == null)
                return ServeExternalStream (stateChange, stream);

            // serve an internal stream
            return ServeInternalStream (stateChange, internalStream);
        }
        #endregion

        #region Allocation

        // serves an internal stream
        private Result ServeInternalStream (StateChange stateChange, InternalStream
            internalStream)
        {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");

            // Audit, Calls and Events run the same lookup and configure steps. Interrupts returns
            // Ok without configuring anything. Any other signal, or a lookup that gives no
            // streamer, breaks out to NotSupported.
            switch (internalStream.Signal)
            {
                case Signals.Audit:
                {
                    // The out flag from the lookup is discarded in each case; only the returned
                    // streamer decides the outcome.
                    bool ignored;
                    IStreamsSignalTypes streamer = signalTypeStreamers.GetInternalSignalStreamer (internalStream,
                        out ignored);
                    if (streamer != null)
                        return streamer.ConfigureInternal (stateChange, internalStream);
                    break;
                }
                case Signals.Interrupts:
                    return Result.Ok;
                case Signals.Calls:
                {
                    bool ignored;

                    IStreamsSignalTypes streamer = signalTypeStreamers.GetInternalSignalStreamer (internalStream,
                        out ignored);
                    if (streamer != null)
                        return streamer.ConfigureInternal (stateChange, internalStream);
                    break;
                }
                case Signals.Events:
                {
                    bool ignored;

                    IStreamsSignalTypes streamer = signalTypeStreamers.GetInternalSignalStreamer (internalStream,
                        out ignored);
                    if (streamer != null)
                        return streamer.ConfigureInternal (stateChange, internalStream);
                    break;
                }
            }


            // no supported service
            return Result.NotSupported;
        }

        // serves an external stream
        private Result ServeExternalStream (StateChange stateChange, Stream
            externalStream)
        {
            PriroraAssert.Assert(externalStream != null, "externalStream != null");

            // An external stream that does not implement IStreamsIn needs no configuration here
            // and reports Ok.
            IStreamsIn streamsIn = externalStream as IStreamsIn;

            if (streamsIn == null)
                return Result.Ok;

            // obtain the stream signalling attribute
            Signals signal = externalStream.Signal;

            // attempt to obtain the external streamer for the txConnection (embodying the
            // combination of protocol and stream signalling attribute)
            IStreamsSignalTypes streamer = signalTypeStreamers.GetExternalSignalStreamer (signal,
                streamsIn.Rx.Terminal);
            // The streamer is keyed by the pair of signal and receiving terminal, so a known
            // signal on an unmatched terminal still gives NotSupported.
            if (streamer == null)
                // no such service
                return Result.NotSupported;

            return streamer.ConfigureExternalStream (stateChange, streamsIn);
        }

        #endregion
    }
}
