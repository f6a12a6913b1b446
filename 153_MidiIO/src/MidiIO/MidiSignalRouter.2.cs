/*
 * Routes MIDI sources into MIDI destinations by address, as a single composed part. CopyConnection
 * and JoinView run the same lookup sequence: resolve the source address, then the dest address,
 * then hand a RoutableLeg to the destination's SourceSummer. CopyConnection adds that leg and
 * JoinView removes it. Each lookup failure returns its own Result code and logs through the shared
 * static trace source, so callers branch on the Result rather than on exceptions.
 */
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
    /// The Shared creation policy makes the composition container hand out one instance, so every
    /// importer routes through the same object.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MidiSignalRouter : SignalRouter<IMidiSource, IMidiDest>
    {
        /// <summary>
        /// The container supplies Router; the constructor passes it to the base together with the
        /// MidiIoRegistry singleton.
        /// </summary>
        [ImportingConstructor]
        private MidiSignalRouter ([Import] Router router) : base (MidiIoRegistry.Instance, router)
        {
        }

        /// <summary>
        /// The trace source is static, so it is shared by all instances; the Trace override exposes
        /// it to the base class.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource ("MidiIO.MidiSignalRouter");

        protected override SeverityTraceSource Trace
        {
            get
            {
                return SeverityTraceSource;
            }
        }

        public Result CopyConnection (Address sourceAddress, Address destAddress)
        {
            int inputAddressRemainder;
            // GetByAddress returns the registered source that owns the address and outputs the
            // leftover part of the address as the remainder, which the leg carries.
            IMidiSource inputParent = Registries.Sources.GetByAddress (sourceAddress, out inputAddressRemainder);

            // Both lookups finish before the summer is touched, so a missing source or destination
            // leaves existing routes unchanged.
            if (inputParent == null)
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.SourceParentNotFound;
            }

            int outputAddressRemainder;
            IMidiDest childWrapperParent = Registries.Dests.GetByAddress (destAddress, out outputAddressRemainder);

            if (childWrapperParent == null)
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.TargetParentNotFound;
            }

            var sourceSummer = childWrapperParent.SourceSummer;

            // The destination remainder picks where on the summer the leg is attached; a false
            // result returns AddSummerSourceFailed.
            if (!sourceSummer.AddSource (new RoutableLeg<IMidiSource> (inputParent, inputAddressRemainder), outputAddressRemainder))
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", childWrapperParent, inputParent);
                return Result.AddSummerSourceFailed;
            }

            SeverityTraceSource.TraceEvent (TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", inputParent, childWrapperParent);
            return Result.Success;
        }

        public Result JoinView (Address sourceAddress, Address destAddress)
        {
            int inputAddressRemainder;
            var inputParent = Registries.Sources.GetByAddress (sourceAddress, out inputAddressRemainder);

            if (inputParent == null)
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.SourceParentNotFound;
            }

            int outputAddressRemainder;
            var childWrapperParent = Registries.Dests.GetByAddress (destAddress, out outputAddressRemainder);

            if (childWrapperParent == null)
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.TargetParentNotFound;
            }

            var sourceSummer = childWrapperParent.SourceSummer;

            // The leg is built exactly as in CopyConnection, so passing the same two addresses
            // targets the leg that CopyConnection added.
            if (!sourceSummer.RemoveSource (new RoutableLeg<IMidiSource> (inputParent, inputAddressRemainder), outputAddressRemainder))
            {
                SeverityTraceSource.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", inputParent, childWrapperParent);
                return Result.AddSummerSourceFailed;
            }

            SeverityTraceSource.TraceEvent (TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", inputParent, childWrapperParent);
            return Result.Success;
        }
    }
}
