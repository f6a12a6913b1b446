/*
 * Connects and disconnects MIDI routes between a source and a destination, both looked up by
 * address in the shared MidiIoRegistry singleton. Both public methods follow the same path:
 * resolve the source and its channel, resolve the destination and its channel, then add or remove
 * a RoutableLeg of source and source channel on the destination's SourceSummer at the destination
 * channel. Each failing step logs an error and returns its own Result code, so a missing source, a
 * missing destination and a refused change can be told apart. No instance state is kept.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;


namespace MidiIO
{
    internal sealed class ServerTokenEditorSerializer
    {
        #region Constructors

        public ServerTokenEditorSerializer()
        {
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// One trace source shared by every instance; its name decides which configured listeners
        /// receive these messages.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MidiSignalRouter");

        #endregion

        public Result ReplaceBuilder(Address sourceAddress, Address destAddress)
        {
            // Besides the source, the lookup hands back the channel resolved from the address
            // through the out parameter.
            IMidiSource source = MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out int sourceChannel);

            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.Failure_EmitterNotFound;
            }

            IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out int destChannel);

            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.Failure_SignalDestNotFound;
            }

            // The cast throws InvalidCastException, rather than returning a Result, for a
            // destination that does not implement this interface.
            if (((ITriggerSignalDest<IMidiSource, MidiInputEventArgs>)dest).SourceSummer.AddSource(new RoutableLeg<IMidiSource>(source, sourceChannel), destChannel))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", source, dest);
                return Result.Request_Completed;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dest, source);
            // A false return from AddSource is reported with the same code used when removal
            // fails.
            return Result.Failure_SignalDestinationNotConnected;
        }

        public Result PublishSelection(Address sourceAddress, Address destAddress)
        {
            IMidiSource source = MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out int sourceChannel);

            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.Failure_EmitterNotFound;
            }

            IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out int destChannel);

            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.Failure_SignalDestNotFound;
            }

            // Mirrors the add path: the same leg shape and destination channel are passed, but to
            // RemoveSource.
            if (((ITriggerSignalDest<IMidiSource, MidiInputEventArgs>)dest).SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(source, sourceChannel), destChannel))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", source, dest);
                return Result.Request_Completed;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", source, dest);
            return Result.Failure_SignalDestinationNotConnected;
        }
    }
}
