namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.Severity;
    using PRIRORA.MidiIO;
    using PRIRORA.SolraLor;
    using System.Diagnostics;

    /// <summary>
    /// Provides methods to make and break routes between MIDI sources and MIDI destinations.
    /// </summary>
    internal sealed class FormManagerOutlineAttribute
    {
        /// <summary>
        /// Defines the trace source for messages from this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiSignalRouter");

        /// <summary>
        /// Routes a source to a destination.
        /// </summary>
        /// <param name="source">Source address.</param>
        /// <param name="dest">Destination address.</param>
        public Result ReplacePage(Address source, Address dest)
        {
            // Get an instance of the MIDI source.
            int sourceIndex;
            // The source is resolved before the destination, so when both addresses are unknown
            // the caller only ever sees FailSourceAddressUnknown.
            IMidiSource midiSource = MidiIoRegistry.Instance.Sources.GetByAddress(source, out sourceIndex);
            if (midiSource == null)
            {
                // The log prefix names RouteSourceToDest rather than this method, so searches of
                // the trace output must use that name.
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", source);
                return Result.FailSourceAddressUnknown;
            }

            // Get an instance of the destination.
            int destIndex;
            // destIndex is passed to the summer alongside the leg, so the route is keyed by both
            // the source's index and the destination's index, not by the objects alone.
            IMidiDest midiDest = MidiIoRegistry.Instance.Dests.GetByAddress(dest, out destIndex);
            if (midiDest == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", dest);
                return Result.FailDestAddressUnknown;
            }

            // Ask the destination to make the route between them.
            if (!midiDest.SourceSummer.AddSource(
                new RoutableLeg<IMidiSource>(midiSource, sourceIndex), destIndex))
            {
                // AddSource reports refusal by returning false rather than throwing, so a refused
                // route maps to FailRoutingVia and nothing else in this method changes state.
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", midiDest, midiSource);
                return Result.FailRoutingVia;
            }

            // Success is logged at Information level, failures at Error.
            traceSource.TraceEvent(TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", midiSource, midiDest);
            return Result.Success;
        }

        /// <summary>
        /// Unroutes a source from a destination.
        /// </summary>
        /// <param name="source">Source address.</param>
        /// <param name="dest">Destination address.</param>
        public Result ShowNetwork(Address source, Address dest)
        {
            // Get an instance of the MIDI source.
            int sourceIndex;
            // Lookups mirror the routing method in the same order, so a leg built here matches one
            // built there only when both indexes come back the same.
            IMidiSource midiSource = MidiIoRegistry.Instance.Sources.GetByAddress(source, out sourceIndex);
            if (midiSource == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", source);
                return Result.FailSourceAddressUnknown;
            }

            // Get an instance of the destination.
            int destIndex;
            IMidiDest midiDest = MidiIoRegistry.Instance.Dests.GetByAddress(dest, out destIndex);
            if (midiDest == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", dest);
                return Result.FailDestAddressUnknown;
            }

            // Ask the destination to unmake the route between them.
            if (!midiDest.SourceSummer.RemoveSource(
                new RoutableLeg<IMidiSource>(midiSource, sourceIndex), destIndex))
            {
                // RemoveSource returning false, for example when the route was never made, is
                // reported as the same FailRoutingVia status used for a refused add.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", midiSource, midiDest);
                return Result.FailRoutingVia;
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", midiSource, midiDest);
            return Result.Success;
        }
    }
}
