/*
 * Applies a StateChange to a stream by handing it to a streamer taken from the imported
 * SignalTypeStreamerRegistry. EnableQueue splits the work by stream kind. An InternalStream is
 * checked by signal type and then given to its internal streamer. Any other stream is configured
 * only if it implements IStreamsIn, through a streamer chosen by signal and receiving terminal. A
 * missing streamer gives NotSupported.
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
    /// <summary>
    /// MEF creates one shared instance and supplies the registry through the private importing
    /// constructor, so the class is obtained by import rather than with new.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConditionTokenDatabaseEditor
    {
        #region Private fields

        private readonly SignalTypeStreamerRegistry streamerRegistry;

        #endregion

        #region Construction and initialization

        [ImportingConstructor]
        private ConditionTokenDatabaseEditor(
            SignalTypeStreamerRegistry streamerRegistry)
            {
            this.streamerRegistry = streamerRegistry;
            }

        #endregion

        #region Constants

        static readonly SeverityTraceSource trace = StreamingNode.Trace;

        #endregion

        #region Public methods

        public Result EnableQueue(StateChange stateChange, Stream stream)
            {
            PriroraAssert.Assert(stream != null, "stream != null");

            ((TraceSource) trace).TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})",
                stateChange, stream);

            var asInternalStream = stream as InternalStream;
            if (asInternalStream == null)
                return ChangeStateOfExternalStream(stateChange, stream);

            return ChangeStateOfInternalStream(stateChange, asInternalStream);
            }

        #endregion

        #region Private methods

        private Result ChangeStateOfInternalStream(StateChange stateChange, InternalStream internalStream)
            {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");

            // Audio, Video and RawAudio go on to a streamer. Codeplug reports Ok without any
            // streamer being asked, and Network or any other signal is NotSupported.
            switch (internalStream.Signal)
                {
                case Signals.Audio:
                case Signals.Video:
                    break;
                case Signals.Codeplug:
                    return Result.Ok;
                case Signals.Network:
                    return Result.NotSupported;
                case Signals.RawAudio:
                    break;
                default:
                    return Result.NotSupported;
                }

            bool isCustomStreamer;
            var streamer = streamerRegistry.GetInternalSignalStreamer(internalStream, out isCustomStreamer);
            if (streamer != null)
                return streamer.ConfigureInternal(stateChange, internalStream);

            return Result.NotSupported;
            }

        private Result ChangeStateOfExternalStream(StateChange stateChange, Stream externalStream)
            {
            PriroraAssert.Assert(externalStream != null, "externalStream != null");

            // A stream that does not implement IStreamsIn needs nothing done here and counts as
            // Ok, so only receiving streams reach a streamer.
            var asStreamIn = externalStream as IStreamsIn;
            if (asStreamIn == null)
                return Result.Ok;

            var signal = externalStream.Signal;
            // The streamer is looked up from the signal together with the terminal of the
            // receiving side, Rx.Terminal.
            var streamer = streamerRegistry.GetExternalSignalStreamer(signal,
                asStreamIn.Rx.Terminal);

            if (streamer == null)
                return Result.NotSupported;

            var result = streamer.ConfigureExternalStream(stateChange, asStreamIn);
            return result;
            }

        #endregion
        }
    }
