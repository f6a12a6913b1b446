using System;
using DspIO;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using Result = PRIRORA.RoutingEngine.Result;
using Signals = PRIRORA.SolraLor.Signals;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Shared policy gives one instance, whether imported as the concrete type or as
    /// IStreamsSignalTypes.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IStreamsSignalTypes))]
    public sealed class DspAudioSignalStreamer : IStreamsSignalTypes
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DspAudioSignalStreamer",
            SourceLevels.Information);

        private readonly DspSignalRouter mRouter;

        private DspAudioSignalStreamer()
        {
            // Import our dependencies
            mRouter = DspSignalRouter.Instance;
        }

        #region IStreamsSignalTypes members

        /// <summary>
        /// Gets the type of signals supported by this streamer
        /// </summary>
        public Signals SignalTypes => Signals.Audio;

        /// <summary>
        /// Gets a value indicating whether this stream type supports internal streams.
        /// </summary>
        public bool SupportsInternalStreams => true;

        /// <summary>
        /// When <c>SupportsInternalStreams</c> is <c>false</c>, this method should return null.
        /// </summary>
        /// <returns>An INominatesStreams.  Null if this streamer supports internal streams.</returns>
        public INominatesStreams StreamsNominator => null;

        /// <summary>
        /// Internal streams name both ends, so Add routes source to destination directly. Remove
        /// passes only the destination, since clearing what feeds it is enough.
        /// </summary>
        Result IStreamsSignalTypes.ConfigureInternal(StateChange action, InternalStream stream)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureInternal");

            switch (action)
            {
                case StateChange.Start:
                    // Uses the stream's own source and destination with no slot registry lookup.
                    return mRouter.MakeRoute(stream.Source, stream.Destination);

                case StateChange.Stop:
                    return mRouter.ClearRoute(stream.Destination);

                default:
                    // Only Start and Stop are handled; any other StateChange throws.
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        Result IStreamsSignalTypes.ConfigureOriginToTerminal(StateChange action, OriginStream origin,
            TerminalStream terminal)
        {
            // Origin-to-terminal pairs never change DSP routing; there is nothing to do, which is Ok.
            return Result.Ok;
        }

        Result IStreamsSignalTypes.ConfigureThroughToTerminal(StateChange action, ThroughStream through,
            TerminalStream terminal)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureThroughToTerminal");

            // The terminal's receive slot picks the DSP source; it is found before the switch, so
            // Remove also fails without an assignment.
            var source = DspAudioSlotAssignmentRegistry.Sources.GetStreamedAudioSource(terminal);
            if (source == null)
                return Result.UnknownSource;

            switch (action)
            {
                case StateChange.Start:
                    // The looked-up source is wrapped on the primary leg before it is routed to
                    // the terminal's destination.
                    return mRouter.MakeRoute(source.ToLeg(), terminal.Destination);

                case StateChange.Stop:
                    return mRouter.ClearRoute(terminal.Destination);

                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        Result IStreamsSignalTypes.ConfigureOriginToThrough(StateChange action, OriginStream origin,
            ThroughStream through)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureOriginToThrough");

            // The origin's transmit slot picks the DSP destination; with no assignment, both Add
            // and Remove return NoDestinationFound.
            var destination = DspAudioSlotAssignmentRegistry.Dests.GetStreamedAudioDest(origin);
            if (destination == null)
                return Result.UnknownDestination;

            switch (action)
            {
                case StateChange.Start:
                    return mRouter.MakeRoute(origin.Source, destination.ToLeg());

                case StateChange.Stop:
                    // Removal here clears the slot destination leg, unlike the other
                    // Stop cases, which clear a destination by address.
                    return mRouter.ClearRoute(destination.ToLeg());

                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        Result IStreamsSignalTypes.ConfigureThroughToThrough(StateChange action, ThroughStream outThrough,
            ThroughStream inThrough)
        {
            // Through-to-through pairs have nothing to do either, which is Ok.
            return Result.Ok;
        }

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return $"{nameof(DspAudioSignalStreamer)}: {((IStreamsSignalTypes)this).BuildTraceMessage()}";
        }

        #endregion
    }
}
