/*
 * Connects and disconnects MIDI routes for the routing engine. MidiSignalStreamer is exported
 * through MEF as a shared IStreamsSignalTypes part for the Midi signal type. It hands its Start
 * and Stop requests for internal and origin-to-terminal streams to a private MidiSignalRouter. The
 * router resolves both addresses through the MidiIoRegistry singleton, then adds a RoutableLeg
 * wrapping the source and its component to the destination's SourceSummer, or removes one, tracing
 * each failure and success. Streams that involve a through point are answered with NotSupported.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace MidiIO
{
    /// <summary>
    /// Does MIDI signal routing for the UMP switch system
    /// </summary>
    internal sealed class MidiSignalRouter
    {
        /// <summary>
        /// Shared by all router instances; every failure is traced at Error level and every
        /// completed change at Information level.
        /// </summary>
        private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("MidiSignalRouter");

        public MidiSignalRouter() { }

        /// <summary>
        /// The source is resolved first, so when both addresses are unknown the result is
        /// UnknownSource and the destination is never looked up.
        /// </summary>
        public Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            // GetByAddress also yields the component the address points at within the source, and
            // that component goes into the leg together with the source.
            var src = PRIRORA.MidiIO.MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out var sourceComponent);
            if (src == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(RouteSourceToDest) + ": Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.UnknownSource;
            }

            var dest = PRIRORA.MidiIO.MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out var destComponent);
            if (dest == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(RouteSourceToDest) + ": Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.UnknownDestination;
            }

            // The leg pairs the source with its component, and the destination's component goes in
            // as a separate argument; a false return means the summer refused the leg.
            if (!dest.SourceSummer.AddSource(new RoutableLeg<PRIRORA.MidiIO.IMidiSource>(src, sourceComponent), destComponent))
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(RouteSourceToDest) + ": Failed to feed \"{0}\" with \"{1}\"", dest, src);
                // A refused add is reported as GeneralError, not as an address error.
                return Result.GeneralError;
            }
            mTrace.TraceEvent(TraceEventType.Information, 0, nameof(RouteSourceToDest) + ": Routed \"{0}\" to \"{1}\"", src, dest);
            return Result.Ok;
        }

        /// <summary>
        /// Follows RouteSourceToDest step for step, with the same lookup order and result codes,
        /// but builds a new RoutableLeg from the resolved source and component and asks the summer
        /// to remove it.
        /// </summary>
        public Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
        {
            var src = PRIRORA.MidiIO.MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out var sourceComponent);
            if (src == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(UnrouteSourceFromDest) + ": Failed to recover MIDI source for \"{0}\".", sourceAddress);
                return Result.UnknownSource;
            }

            var dest = PRIRORA.MidiIO.MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out var destComponent);
            if (dest == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(UnrouteSourceFromDest) + ": Failed to recover MIDI dest for \"{0}\".", destAddress);
                return Result.UnknownDestination;
            }

            if (!dest.SourceSummer.RemoveSource(new RoutableLeg<PRIRORA.MidiIO.IMidiSource>(src, sourceComponent), destComponent))
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, nameof(UnrouteSourceFromDest) + ": Failed to unmake route from \"{0}\" to \"{1}\"", src, dest);
                return Result.GeneralError;
            }
            mTrace.TraceEvent(TraceEventType.Information, 0, nameof(UnrouteSourceFromDest) + ": Unmade route from \"{0}\" to \"{1}\"", src, dest);
            // Success on removal also returns Ok; callers tell the two operations apart by the
            // request they made.
            return Result.Ok;
        }
    }
}

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Class that supplies the methods necessary for binding MIDI feeds with this assembly.
    /// </summary>
    [Export(typeof(IStreamsSignalTypes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class MidiSignalStreamer : IStreamsSignalTypes
    {
        /// <summary>
        /// The part is created once per container because of CreationPolicy.Shared, so all MIDI
        /// stream configuration made through that container goes through this single router.
        /// </summary>
        private readonly global::MidiIO.MidiSignalRouter mRouter = new global::MidiIO.MidiSignalRouter();

        public MidiSignalStreamer() { }

        public Signals SignalTypes => Signals.Midi;

        public bool SupportsInternalStreams => true;

        /// <summary>
        /// Internal streams are supported, but no nominator is offered: this getter always returns
        /// null.
        /// </summary>
        public INominatesStreams StreamsNominator => null;

        Result IStreamsSignalTypes.ConfigureInternal(StateChange action, InternalStream stream)
        {
            switch (action)
            {
                // Start makes a route and Stop removes it; any other action throws.
                case StateChange.Start:
                    return mRouter.RouteSourceToDest(stream.Source, stream.Destination);
                case StateChange.Stop:
                    return mRouter.UnrouteSourceFromDest(stream.Source, stream.Destination);
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(action));
            }
        }

        /// <summary>
        /// Routes from the origin's Source to the terminal's Destination; Start and Stop map to
        /// route and unroute as in ConfigureInternal, and any other action throws.
        /// </summary>
        Result IStreamsSignalTypes.ConfigureOriginToTerminal(StateChange action, OriginStream stream1, TerminalStream stream2)
        {
            switch (action)
            {
                case StateChange.Start:
                    return mRouter.RouteSourceToDest(stream1.Source, stream2.Destination);
                case StateChange.Stop:
                    return mRouter.UnrouteSourceFromDest(stream1.Source, stream2.Destination);
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(action));
            }
        }

        // Any of these return an error since we don't support any non-termination at the moment.
        Result IStreamsSignalTypes.ConfigureThroughToTerminal(StateChange action, ThroughStream stream1, TerminalStream stream2) { return Result.NotSupported; }

        Result IStreamsSignalTypes.ConfigureOriginToThrough(StateChange action, OriginStream stream1, ThroughStream stream2) { return Result.NotSupported; }

        Result IStreamsSignalTypes.ConfigureThroughToThrough(StateChange action, ThroughStream stream1, ThroughStream stream2) { return Result.NotSupported; }

        public override string ToString()
        {
            // The text comes from the BuildTraceMessage extension applied to this instance,
            // prefixed with the class name.
            return nameof(MidiSignalStreamer) + ": " + this.BuildTraceMessage();
        }
    }
}
