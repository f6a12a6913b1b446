/*
 * Connects and disconnects MIDI sources and destinations by address, as one shared MEF-exported
 * router. Both public methods follow the same order: resolve the source address to a source and
 * device index, resolve the destination address to a destination and port index, then add or
 * remove a leg on that destination's source summer. Each failing step writes an error trace and
 * returns its own Result code, and success writes an information trace.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.MidiIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace MidiIO
{
    /// <summary>
    /// With the Shared policy the container creates one instance and gives it to every importer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MidiSignalRouter : SignalRouter<IMidiSource, IMidiDest>
    {
        #region Constructors ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// MEF calls this private constructor and injects the Router; the base gets the
        /// MidiIoRegistry singleton, which supplies the registries used below.
        /// </summary>
        [ImportingConstructor]
        private MidiSignalRouter([Import] Router router) : base(MidiIoRegistry.Instance, router)
        {
        }

        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////


        #region SignalRouter ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Static, so all uses share one trace source; the Trace override hands it to the base
        /// class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiIO.MidiSignalRouter");
        protected override SeverityTraceSource Trace => traceSource;


        /// <summary>
        /// Creates a route. The source is checked first, so an invalid source returns
        /// SrcAddrInvalid even when the destination is also invalid, and nothing changes unless
        /// both resolve.
        /// </summary>
        public Result ResolveSymbol(Address srcAddress, Address destAddress)
        {
            int devIndex;
            var src = Registries.Sources.GetByAddress(srcAddress, out devIndex);
            if (src == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".",
                    srcAddress);
                return Result.SrcAddrInvalid;
            }

            int portIndex;
            var dest = Registries.Dests.GetByAddress(destAddress, out portIndex);
            if (dest == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".",
                    destAddress);
                return Result.DstAddrInvalid;
            }

            // The leg pairs the source with its device index and is fed to the summer at the
            // destination's port index; a false return becomes RouteFailed.
            if (!dest.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(src, devIndex), portIndex))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dest, src);
                return Result.RouteFailed;
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", src, dest);
            return Result.Success;
        }

        /// <summary>
        /// Removes a route, resolving both addresses in the same order as ResolveSymbol.
        /// </summary>
        public Result FormatVector(Address srcAddress, Address destAddress)
        {
            int devIndex;
            var src = Registries.Sources.GetByAddress(srcAddress, out devIndex);
            if (src == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".",
                    srcAddress);
                return Result.SrcAddrInvalid;
            }

            int portIndex;
            var dest = Registries.Dests.GetByAddress(destAddress, out portIndex);
            if (dest == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".",
                    destAddress);
                return Result.DstAddrInvalid;
            }

            // The leg is built exactly as when routing, so it names the same source, device index
            // and port; a false return becomes RouteFailed.
            if (!dest.SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(src, devIndex), portIndex))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", src, dest);
                return Result.RouteFailed;
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", src, dest);
            return Result.Success;
        }

        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////
    }
}
