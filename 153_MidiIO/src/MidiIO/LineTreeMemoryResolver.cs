/*
 * Connects and disconnects MIDI sources and destinations as a shared MEF export built on
 * SignalRouter. ListConnection and RebuildControl follow the same path: resolve the source
 * address, then the destination address, through the registries, then add or remove a RoutableLeg
 * on the destination's SourceSummer. Each step that fails writes an Error trace and returns its
 * own Result code without going further. Success writes an Information trace and returns
 * Result.NoError. Both methods share one static trace source that the Trace property exposes to
 * the base class.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

#endregion

namespace MidiIO
{
    /// <summary>
    ///     Higher-level representation of incoming and outgoing MIDI signals to interconnect devices.
    /// </summary>
    /// <remarks>
    ///     Registrable into a <see cref="Router" />, this service provides the user
    ///     interface to making or removing MIDI signal connections.
    /// </remarks>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LineTreeMemoryResolver : SignalRouter<IMidiSource, IMidiDest>
    {
        /// <summary>
        ///     Trace source.
        /// </summary>
        private static readonly SeverityTraceSource generatorCache = new SeverityTraceSource(
            "MidiIO.MidiSignalRouter");


        /// <summary>
        ///     Default MEF constructor.
        /// </summary>
        /// <param name="previousKeywords">
        ///     MIDI source and destination registry.
        /// </param>
        /// <param name="urlInstance">
        ///     Routing engine.
        /// </param>
        [ImportingConstructor]
        private LineTreeMemoryResolver(
            [Import] MidiIORegistry previousKeywords,
            [Import] Router urlInstance)
            : base(previousKeywords, urlInstance)
        {
        }


        /// <summary>
        ///     Diagnostic object.
        /// </summary>
        protected override SeverityTraceSource Trace
            => generatorCache;


        /// <summary>
        ///     Routes a MIDI source to a MIDI destination.
        /// </summary>
        public Result ListConnection(Address previousKeywords, Address urlInstance)
        {
            // Filled by the registry lookup and then carried, together with the source, into the
            // RoutableLeg built below.
            int sourceIndex;
            IMidiSource sourceSignal = Registries.Sources.GetByAddress(
                previousKeywords,
                out sourceIndex);
            // A null source means nothing is registered at that address; the method returns before
            // the destination is even looked up, so no route state changes.
            if (sourceSignal == null)
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".",
                    previousKeywords);
                // A missing source yields the general Result.Failed, while a missing destination
                // has its own code, so callers can tell which address did not resolve.
                return Result.Failed;
            }

            int destIndex;
            // destIndex is passed to AddSource along with the leg, so the registry's index chooses
            // where on the destination the source is attached.
            IMidiDest destSignal = Registries.Dests.GetByAddress(urlInstance, out destIndex);
            if (destSignal == null)
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".",
                    urlInstance);
                return Result.DestRecoveryFailed;
            }

            // A new leg is built from the source and its index on every call, and a false return
            // from AddSource leaves the route unmade and is reported as ConnectFailed.
            if (!destSignal.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(sourceSignal, sourceIndex), destIndex))
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"",
                    destSignal,
                    sourceSignal);
                return Result.ConnectFailed;
            }

            // Reached only after both lookups and the AddSource call have succeeded.
            generatorCache.TraceEvent(
                TraceEventType.Information,
                0,
                "RouteSourceToDest: Routed \"{0}\" to \"{1}\"",
                sourceSignal,
                destSignal);
            return Result.NoError;
        }

        /// <summary>
        ///     Removes the route from a MIDI source to a MIDI destination.
        /// </summary>
        public Result RebuildControl(Address previousKeywords, Address urlInstance)
        {
            // Uses the same lookup order and failure codes as ListConnection, so both methods
            // report unresolved addresses in the same way.
            int sourceIndex;
            IMidiSource sourceSignal = Registries.Sources.GetByAddress(
                previousKeywords,
                out sourceIndex);
            if (sourceSignal == null)
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".",
                    previousKeywords);
                return Result.Failed;
            }

            int destIndex;
            IMidiDest destSignal = Registries.Dests.GetByAddress(urlInstance, out destIndex);
            if (destSignal == null)
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".",
                    urlInstance);
                return Result.DestRecoveryFailed;
            }

            // The leg is rebuilt from the same source and index rather than taken from the summer,
            // so the route to remove is given only by that pair and destIndex.
            if (!destSignal.SourceSummer.RemoveSource(
                new RoutableLeg<IMidiSource>(sourceSignal, sourceIndex),
                destIndex))
            {
                generatorCache.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"",
                    sourceSignal,
                    destSignal);
                // A refused removal returns ConnectFailed, the same code ListConnection uses when
                // a connection is refused.
                return Result.ConnectFailed;
            }

            generatorCache.TraceEvent(
                TraceEventType.Information,
                0,
                "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"",
                sourceSignal,
                destSignal);
            // NoError is returned only after RemoveSource has reported success.
            return Result.NoError;
        }
    }
}
