namespace PRIRORA.GpiIO
{
    using System;
    using System.ComponentModel.Composition;
    using SolraLor;
    using Severity;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// Streams GPI signal types.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IStreamsSignalTypes))]
    [Export]
    public class GpiSignalStreamer : IStreamsSignalTypes
    {
        /// <summary>
        /// The router.
        /// </summary>
        private readonly GpiSignalRouter router = new GpiSignalRouter();

        /// <summary>
        /// Gets the Trace.
        /// </summary>
        protected SeverityTraceSource Trace
        {
            // The trace source is shared per assembly, so every streamer instance writes to the
            // same trace.
            get { return global::PRIRORA.GpiIO.Traces.GpiIO; }
        }

        /// <summary>
        /// The signals supported by this streamer
        /// </summary>
        public Signals SignalTypes
        {
            get { return Signals.Gpio; }
        }

        /// <summary>
        /// Does this streamer support internal streams?
        /// </summary>
        public bool SupportsInternalStreams
        {
            get { return true; }
        }

        /// <summary>
        /// Optional. Only if non-null, an auxillary streams nominator used for streaming non-default signal types on
        /// origin or terminal streams not targeted at internal endpoints.
        /// </summary>
        public INominatesStreams StreamsNominator
        {
            get { return null; }
        }
        
        /// <summary>
        /// Start and Stop both arrive here; any other action throws rather than returning a failure
        /// Result.
        /// </summary>
        Result IStreamsSignalTypes.ConfigureInternal(StateChange action, InternalStream stream)
        {
            // Internal streams are added/removed by the same method, so use the action to differentiate.
            switch (action)
            {
                case StateChange.Start:
                    // Making a stream adds a route from the internal source to the destination.
                    return this.router.MakeRoute(stream.Source, stream.Destination);
                case StateChange.Stop:
                    // Breaking a stream is passed to the router's UnmakeRoute for the same
                    // source and destination pair.
                    return this.router.UnmakeRoute(stream.Source, stream.Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        Result IStreamsSignalTypes.ConfigureOriginToTerminal(StateChange action, OriginStream originStream, TerminalStream terminalStream)
        {
            // Some extrinsic streams are added/removed by the same method, so use the action to differentiate.
            switch (action)
            {
                case StateChange.Start:
                    // For origin-to-terminal streams, the route runs from the origin's source to
                    // the terminal's destination.
                    return this.router.MakeRoute(originStream.Source, terminalStream.Destination);
                case StateChange.Stop:
                    return this.router.UnmakeRoute(originStream.Source, terminalStream.Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        /// Any stream involving a through stream fails with an unsupported result, whichever the
        /// action.
        /// </summary>
        Result IStreamsSignalTypes.ConfigureThroughToTerminal(StateChange action, ThroughStream throughStream, TerminalStream terminalStream)
        {
            // We don't have endpoints that implement IForwardSelriFen, so our implementation fails for unimplemented endpoint types.
            return Result.NotSupported;
        }
        
        Result IStreamsSignalTypes.ConfigureOriginToThrough(StateChange action, OriginStream originStream, ThroughStream throughStream)
        {
            // We don't have endpoints that implement IForwardSelriFen, so our implementation fails for unimplemented endpoint types.
            return Result.NotSupported;
        }

        Result IStreamsSignalTypes.ConfigureThroughToThrough(StateChange action, ThroughStream sourceStream, ThroughStream destinationStream)
        {
            // We don't have endpoints that implement IForwardSelriFen, so our implementation fails for unimplemented endpoint types.
            return Result.NotSupported;
        }

        public override string ToString()
        {
            // The text comes from the BuildTraceMessage extension, following the fixed prefix.
            return "GpiSignalStreamer: " + this.BuildTraceMessage();
        }
    }
}
