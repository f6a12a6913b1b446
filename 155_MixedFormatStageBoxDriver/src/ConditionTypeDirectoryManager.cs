/*
 * Defines an input audio channel driver whose channels are numbered one after another on a slot,
 * each built from an AudioChannelDomainsBuilder with IoStyle.Input. The static factory makes one
 * driver per number, and each constructor attaches a local ownership enforcer and then refreshes
 * the name. The enforcer's context is exposed only through IOwnable, every instance reports the
 * Cosine ownership domain, and Dispose releases the enforcer before the base class is disposed.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Monitoring.Tracing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioInputChannel{TParameter}" />.
    /// </summary>
    internal sealed class ConditionTypeDirectoryManager : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel,
        IOwnable
    {
        /// <summary>
        /// One trace source is shared by every instance of this driver, so all channels log under
        /// the same source name.
        /// </summary>
        [NotNull] private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Created in the constructor and released in Dispose, so its lifetime matches the
        /// driver's.
        /// </summary>
        [NotNull] private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The base constructor runs first and builds the channel's domains from the slot and
        /// number, before any field of this class is assigned.
        /// </summary>
        private ConditionTypeDirectoryManager(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            // Built here, after the base constructor, so the extension method sees a fully set-up
            // base channel. It is assigned before RefreshName is called.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        /// <summary>
        ///     Creates the channel drivers for the given slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        /// <param name="firstNumber">The first channel number, 1 by default.</param>
        [NotNull]
        public static ConditionTypeDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count,
            ushort firstNumber = 1)
        {
            // There is no null check on slot here. With firstNumber 9 and count 8, drivers 9
            // through 16 are made, and a count of 0 gives an empty array.
            return Range(firstNumber, count).Select(n => new ConditionTypeDirectoryManager(slot, n)).ToArray();
        }

        /// <summary>
        /// Explicit implementation, so the context can only be reached through an IOwnable
        /// reference and never through the class itself.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>Gets the name parameter.</summary>
        /// <value>The name parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter NameParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);

        /// <summary>Gets the label parameter.</summary>
        /// <value>The label parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter LabelParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);

        /// <summary>
        /// Returns the shared static source, never a per-instance one.
        /// </summary>
        [NotNull] public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Fixed for every instance: although the type allows null, this override never returns it.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Cosine;

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is managed state, so it is released only on an explicit Dispose,
                // with disposing true.
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
