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
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioInputChannel{TParameter}" />.
    /// </summary>
    internal sealed class PackageSettingsDirectoryManager : AudioInputChannel<AnalogueInputWithLineGainParameterId>,
        ITransmittedChannel,
        IOwnable
    {
        /// <summary>
        /// The trace source name differs from the class name, so log filters must use this string.
        /// </summary>
        [NotNull] private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        [NotNull] private readonly GainAdjustmentHandler gainAdjustmentHandler;
        [NotNull] private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;

        private PackageSettingsDirectoryManager(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            // The handler needs the line gain parameter, which the base constructor must already
            // have created.
            gainAdjustmentHandler = new GainAdjustmentHandler(DisablePartitionAndReplaceDomain,
                LineGain.ConfigureLineGainRange);

            // The enforcer is built after the gain handler, and RefreshName runs last, once both
            // exist.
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
        public static PackageSettingsDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count,
            ushort firstNumber = 1)
        {
            // Numbers run from firstNumber for count channels, so 3 channels from 5 give numbers
            // 5, 6 and 7; a count of zero gives an empty array.
            return Range(firstNumber, count).Select(n => new PackageSettingsDirectoryManager(slot, n)).ToArray();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>Gets the name parameter.</summary>
        /// <value>The name parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter NameParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Name);

        /// <summary>Gets the label parameter.</summary>
        /// <value>The label parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter LabelParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Label);

        /// <summary>Gets the line gain parameter.</summary>
        /// <value>The line gain parameter.</value>
        [PublicAPI]
        [NotNull]
        internal GainDeviceParameter DisablePartitionAndReplaceDomain =>
            GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain);

        /// <summary>
        ///     Configures the available gain ranges through the adjustment handler.
        /// </summary>
        /// <param name="modeParameter">
        ///     The mode parameter passed on to the adjustment handler.
        /// </param>
        [UsedImplicitly]
        public void ViewViewAndReplaceDomain([NotNull] IntDeviceParameter modeParameter)
        {
            // No channel-level modifier is passed here; only the given mode parameter feeds the
            // range.
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, modeParameter);
        }

        [NotNull] public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Ownership for this channel is held in the Cosine domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Cosine;

        /// <summary>
        /// The enforcer is disposed only on explicit disposal, and the finally block makes sure the
        /// base is disposed even if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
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
