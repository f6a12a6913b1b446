using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace MidiIO
{
    /// <summary>
    /// Contains routines for making various kinds of MIDI connections.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MidiSignalRouter : SignalRouter<IMidiSource, IMidiDest>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MidiSignalRouter"/> class.
        /// Constructor for MEF.
        /// </summary>
        /// <param name="registry">MIDI IO Registry.</param>
        /// <param name="router">Routing context.</param>
        [ImportingConstructor]
        private MidiSignalRouter([Import]MidiIORegistry registry,
                                 [Import]Router router)
            : base(registry, router)
        { 
        }

        /// <summary>
        /// Static, so every instance logs under the one "MidiIO.MidiSignalRouter" source; the class
        /// is also exported as Shared, so MEF hands out a single instance.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiIO.MidiSignalRouter");

        /// <inheritdoc />
        protected override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Create a MIDI routing for the specified source and destination addresses.
        /// </summary>
        /// <param name="sourceAddress">Source to be routed.</param>
        /// <param name="destAddress">Destination to recieve.</param>
        /// <returns>OK if successful; ERR otherwise.</returns>
        public Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            int sourceChan;
            // The channel comes only from the address lookup; when no source is found the method
            // returns before sourceChan is read.
            IMidiSource source = Registries.Sources.GetByAddress(sourceAddress, out sourceChan);
            if (source is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                // A missing source reports IE_PARAMETER and a missing destination reports IE_SINK,
                // so callers can tell which address failed; the source is checked first, so when
                // both are missing only IE_PARAMETER is returned.
                return Result.IE_PARAMETER;
            }

            int destChan;
            IMidiDest dest = Registries.Dests.GetByAddress(destAddress, out destChan);
            if (dest is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.IE_SINK;
            }

            // A leg pairs the source with the channel its address resolved to, so one source
            // reached through different channels gives different legs; destChan selects the
            // destination's input.
            if (!dest.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(source, sourceChan), destChan))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dest, source);
                // A false result from the summer is returned as IE_ROUTING, apart from the address
                // lookup failures above.
                return Result.IE_ROUTING;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", source, dest);
            return Result.I_OK;
        }

        /// <summary>
        /// Remove a MIDI routing for the specified source and destination addresses.
        /// </summary>
        /// <param name="sourceAddress">Source to be unrouted.</param>
        /// <param name="destAddress">Destination to not recieve.</param>
        /// <returns>OK if successful; ERR otherwise.</returns>
        public Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
        {
            int sourceChan;
            IMidiSource source = Registries.Sources.GetByAddress(sourceAddress, out sourceChan);
            if (source is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.IE_PARAMETER;
            }

            int destChan;
            IMidiDest dest = Registries.Dests.GetByAddress(destAddress, out destChan);
            if (dest is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.IE_SINK;
            }

            // The leg is rebuilt from the same address lookup as when routing, so removal only
            // matches a route made from an address that resolves to the same source and channel.
            if (!dest.SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(source, sourceChan), destChan))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", source, dest);
                return Result.IE_ROUTING;
            }
            
            traceSource.TraceEvent(TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", source, dest);
            return Result.I_OK;
        }
    }
}
