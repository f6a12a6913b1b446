namespace PRIRORA.DanteRouting;

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;

/// <summary>
/// A registry of Dante audio sources keyed by a <see cref="IStreamsOut"/> instance and destinations keyed by a <see cref="IStreamsIn"/> instance.
/// </summary>
public static class DanteAudioSlotAssignmentRegistry
{
    /// <summary>
    /// The source terminal registry
    /// </summary>
    private static readonly SourceToTerminalSlotAssignmentRegistry SourceTerminals = new SourceToTerminalSlotAssignmentRegistry();

    /// <summary>
    /// The destination terminal registry
    /// </summary>
    private static readonly DestToTerminalSlotAssignmentRegistry DestTerminals = new DestToTerminalSlotAssignmentRegistry();

    /// <summary>
    /// Gets the sources registry
    /// </summary>
    public static SourceToTerminalSlotAssignmentRegistry Sources => SourceTerminals;

    /// <summary>
    /// Gets the destinations registry
    /// </summary>
    public static DestToTerminalSlotAssignmentRegistry Dests => DestTerminals;

    /// <summary>
    /// A registry of Dante audio source keyed by a <see cref="IStreamsOut"/> instance
    /// </summary>
    public sealed class SourceToTerminalSlotAssignmentRegistry : TerminalSlotAssignmentRegistry<IDanteAudioSource>
    {
        internal SourceToTerminalSlotAssignmentRegistry()
        {
        }

        /// <summary>
        /// Raised with the sources each assignment registers, at their addresses in <see cref="DanteIoRegistry"/>.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>>> ItemsRegistered;

        /// <inheritdoc />
        protected override void OnAssigned(ICollection<IDanteAudioSource> assigned)
        {
            this.ItemsRegistered?.Invoke(this, new RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>>(new AddressedRoutables<IDanteAudioSource>(
                assigned.Select(source => new AddressedRoutable<IDanteAudioSource>(source, DanteIoRegistry.Instance.Sources.GetAddress(source))).ToArray())));
        }

        /// <summary>
        /// Gets the audio source.
        /// </summary>
        /// <param name="iStreamsOut">The <see cref="IStreamsOut"/> instance</param>
        /// <returns>The assigned audio source</returns>
        public IDanteAudioSource? GetAudioSource(IStreamsOut? iStreamsOut)
        {
            // A null stream yields no assignment rather than an exception.
            if (iStreamsOut is null)
            {
                return null;
            }

            // Sources are keyed by the transmit side (Tx) terminal and slot number.
            return this.GetAssignment(new TerminalSlot(iStreamsOut.Tx.Terminal, iStreamsOut.Tx.SlotNumber));
        }
    }

    /// <summary>
    /// A registry of Dante audio destinations keyed by a <see cref="IStreamsIn"/> instance
    /// </summary>
    public sealed class DestToTerminalSlotAssignmentRegistry : TerminalSlotAssignmentRegistry<IDanteAudioDest>
    {
        internal DestToTerminalSlotAssignmentRegistry()
        {
        }

        /// <summary>
        /// Raised with the dests each assignment registers, at their addresses in <see cref="DanteIoRegistry"/>.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>>> ItemsRegistered;

        /// <inheritdoc />
        protected override void OnAssigned(ICollection<IDanteAudioDest> assigned)
        {
            this.ItemsRegistered?.Invoke(this, new RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>>(new AddressedRoutables<IDanteAudioDest>(
                assigned.Select(dest => new AddressedRoutable<IDanteAudioDest>(dest, DanteIoRegistry.Instance.Dests.GetAddress(dest))).ToArray())));
        }

        /// <summary>
        /// Gets the audio destination.
        /// </summary>
        /// <param name="iStreamsIn">The <see cref="IStreamsIn"/> instance</param>
        /// <returns>The audio destination</returns>
        public IDanteAudioDest? GetAudioDest(IStreamsIn? iStreamsIn)
        {
            if (iStreamsIn is null)
            {
                return null;
            }

            // Destinations are keyed by the receive side (Rx) terminal and slot number.
            return this.GetAssignment(new TerminalSlot(iStreamsIn.Rx.Terminal, iStreamsIn.Rx.SlotNumber));
        }
    }
}
