/*
 * Turns the streaming engine's audio stream requests into Dante subscriptions. Each Configure
 * method first resolves the two endpoints, then sends StateChange.Start to
 * DanteAudioSignalRouter.RouteSourceToDest and Stop to UnrouteSourceFromDest. Origin, terminal and
 * internal streams pass their addresses straight to the router. Through streams are first resolved
 * through DanteAudioSlotAssignmentRegistry: the Tx slot gives the source and the Rx slot gives the
 * destination. Instance is assigned only in the constructor, so it stays null until the shared
 * part has been created.
 */
namespace PRIRORA.DanteRouting;

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

/// <summary>
/// A Dante AUDIO signal router.
/// </summary>
[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
[Export(typeof(IStreamsSignalTypes))]
public sealed class DanteAudioSignalStreamer : IStreamsSignalTypes
{
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(DanteAudioSignalStreamer), SourceLevels.Information);

    /// <summary>
    /// The static instance
    /// </summary>
    private static DanteAudioSignalStreamer? instance;

    /// <summary>
    /// Publishing this object through the static Instance lets code outside the composition
    /// container reach the shared streamer.
    /// </summary>
    private DanteAudioSignalStreamer()
    {
        Instance = this;
    }

    /// <summary>
    /// Gets the static instance of the <see cref="DanteAudioSignalStreamer"/> class.
    /// </summary>
    public static DanteAudioSignalStreamer? Instance { get => instance; private set => instance = value; }

    /// <inheritdoc />
    public Signals SignalTypes => Signals.Audio;

    /// <inheritdoc />
    public bool SupportsInternalStreams => true;

    /// <inheritdoc />
    public INominatesStreams StreamsNominator => Singleton<DanteAudioSignalStreamsNominator>.Instance;

    /// <summary>
    /// Both endpoints are addresses, and the router resolves them, so a source address may be a
    /// Dante or a RENSAVIA67 source. This overload checks no Signal value before routing.
    /// </summary>
    Result IStreamsSignalTypes.ConfigureInternal(StateChange action, InternalStream stream)
    {
        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureInternal");

        // Only Start and Stop are handled; any other StateChange value throws instead of returning
        // a Result.
        switch (action)
        {
            case StateChange.Start:
                return DanteAudioSignalRouter.RouteSourceToDest(stream.Source, stream.Destination);

            case StateChange.Stop:
                return DanteAudioSignalRouter.UnrouteSourceFromDest(stream.Source, stream.Destination);

            default:
                throw new ArgumentOutOfRangeException(nameof(action));
        }
    }

    /// <inheritdoc />
    Result IStreamsSignalTypes.ConfigureOriginToTerminal(StateChange action, OriginStream origin, TerminalStream terminal)
    {
        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureOriginToTerminal");

        // Only the origin's signal is checked, and a non-audio origin returns before the router is
        // called.
        if (origin.Signal != Signals.Audio)
        {
            return Result.InvalidSignal;
        }

        switch (action)
        {
            case StateChange.Start:
                return DanteAudioSignalRouter.RouteSourceToDest(origin.Source, terminal.Destination);

            case StateChange.Stop:
                return DanteAudioSignalRouter.UnrouteSourceFromDest(origin.Source, terminal.Destination);

            default:
                throw new ArgumentOutOfRangeException(nameof(action));
        }
    }

    /// <inheritdoc />
    Result IStreamsSignalTypes.ConfigureThroughToTerminal(StateChange action, ThroughStream through, TerminalStream terminal)
    {
        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureThroughToTerminal");

        if (through.Signal != Signals.Audio)
        {
            return Result.InvalidSignal;
        }

        // The through stream's Tx terminal and slot select the assigned Dante source. Because the
        // result is an IDanteAudioSource, the RENSAVIA67 lookup in the router is never used on
        // this path.
        IDanteAudioSource? source = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(through);
        if (source == null)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Could not find audio source for Terminal {through.Tx.Terminal}, Slot {through.Tx.SlotNumber}");
            return Result.UnknownSource;
        }

        switch (action)
        {
            case StateChange.Start:
                // The terminal address must still resolve to a registered Dante destination inside
                // the router, otherwise the result is UnknownDestination.
                return DanteAudioSignalRouter.RouteSourceToDest(source, terminal.Destination);

            case StateChange.Stop:
                return DanteAudioSignalRouter.UnrouteSourceFromDest(source, terminal.Destination);

            default:
                throw new ArgumentOutOfRangeException(nameof(action));
        }
    }

    /// <inheritdoc />
    Result IStreamsSignalTypes.ConfigureOriginToThrough(StateChange action, OriginStream origin, ThroughStream through)
    {
        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ConfigureOriginToThrough");

        if (origin.Signal != Signals.Audio)
        {
            return Result.InvalidSignal;
        }

        // Here the through stream's Rx terminal and slot pick the destination, while the origin
        // address is resolved later by the router.
        IDanteAudioDest? dest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(through);
        if (dest == null)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Could not find audio destination for Terminal {through.Rx.Terminal}, slot {through.Rx.SlotNumber}");
            return Result.UnknownDestination;
        }

        switch (action)
        {
            case StateChange.Start:
                return DanteAudioSignalRouter.RouteSourceToDest(origin.Source, dest);

            case StateChange.Stop:
                // Stopping returns DisconnectedRoute without clearing anything when the
                // destination is not currently subscribed to this source.
                return DanteAudioSignalRouter.UnrouteSourceFromDest(origin.Source, dest);

            default:
                throw new ArgumentOutOfRangeException(nameof(action));
        }
    }

    /// <inheritdoc />
    Result IStreamsSignalTypes.ConfigureThroughToThrough(StateChange action, ThroughStream through1, ThroughStream through2)
    {
        // This always returns InvalidSignal, whatever the action, so no route is ever made between
        // two through streams.
        return Result.InvalidSignal;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(DanteAudioSignalStreamer)}: {this.BuildTraceMessage()}";
    }
}
