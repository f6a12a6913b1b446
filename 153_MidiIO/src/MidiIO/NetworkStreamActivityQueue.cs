/*
 * Connects or disconnects one MIDI source and one MIDI destination, both looked up by address in
 * the shared MidiIoRegistry singleton. Both methods take the same path: resolve the source address
 * to a source and its leg, then resolve the destination address to a destination and its leg, then
 * add or remove that source leg on the destination's SourceSummer. Each failed step logs an error
 * and returns its own Result code, and success logs at Information level.
 */
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;

namespace MidiIO
{
    /// <summary>
    ///  Makes and unmakes routes between MIDI sources and MIDI destinations.
    /// </summary>
    sealed class NetworkStreamActivityQueue
    {
        public NetworkStreamActivityQueue()
        {
        }
        
        /// <summary>
        /// One static trace source, shared by every instance, receives the error and information
        /// events from both methods.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource("MidiSignalRouter");

        /// <summary>
        /// The first address names the source and the second the destination. The result is
        /// NotFound when no source is found, NameNotFound when no destination is found, NotAbove
        /// when AddSource refuses, and CheckPassed otherwise. The destination is not looked up when
        /// the source lookup fails.
        /// </summary>
        public Result FindStore(Address queryHeader, Address currentKeywords)
        {
            int leg;
            // The out leg is the source's leg number, which is paired with the source below.
            IMidiSource source = MidiIoRegistry.Instance.Sources.GetByAddress(queryHeader, out leg);
            if(source == null)
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".",
                    queryHeader);
                return Result.NotFound;
            }

            int destLeg;
            IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(currentKeywords, out destLeg);
            if(dest == null)
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".",
                    currentKeywords);
                return Result.NameNotFound;
            }

            // The route is recorded only in the destination's summer, and destLeg picks which of
            // its legs is fed.
            if(!dest.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(source, leg), destLeg))
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"",
                    dest, source);
                    
                return Result.NotAbove;
            }

            NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Information, 0,
                "RouteSourceToDest: Routed \"{0}\" to \"{1}\"",
                source, dest);
            return Result.CheckPassed;
        }

        /// <summary>
        /// Undoes a route with the same lookups, order and result codes as FindStore, but calls
        /// RemoveSource.
        /// </summary>
        public Result BuildAssistant(Address queryHeader, Address currentKeywords)
        {
            int leg;
            IMidiSource source =
                MidiIoRegistry.Instance.Sources.GetByAddress(queryHeader, out leg);
            if(source == null)
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".",
                    queryHeader);
                return Result.NotFound;
            }

            int destLeg;
            IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(currentKeywords, out destLeg);
            if(dest == null)
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".",
                    currentKeywords);
                return Result.NameNotFound;
            }

            // A new RoutableLeg is built from the resolved source and leg, not one kept from
            // routing. A false return is reported as NotAbove.
            if(!dest.SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(source, leg), destLeg))
            {
                NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Error, 0,
                    "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"",
                    source, dest);
                return Result.NotAbove;
            }

            NetworkStreamActivityQueue.trace.TraceEvent(TraceEventType.Information, 0,
                "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"",
                source, dest);
            return Result.CheckPassed;
        }
    }
}
