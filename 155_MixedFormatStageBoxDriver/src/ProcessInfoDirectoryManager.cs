/*
 * Defines an analogue input channel driver with mic gain, one per number on a slot, each built
 * from an AudioChannelDomainsBuilder with IoStyle.Input. The constructor sets up, in order, a gain
 * adjustment handler around the mic gain parameter, a channel gain modifier tied to the
 * MicMinus20Db switch, a MicModeAutoReadOnlyHandler over this channel, and a local ownership
 * enforcer, and then refreshes the name. ViewViewAndReplaceDomain passes a mode parameter on to
 * the same gain handler. Dispose releases the mic-mode handler and then the enforcer, and always
 * ends in base.Dispose.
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
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioInputChannel{TParameter}" />.
    /// </summary>
    internal sealed class ProcessInfoDirectoryManager : AudioInputChannel<AnalogueInputWithMicParameterId>,
        ITransmittedChannel,
        IOwnable
    {
        /// <summary>
        /// Shared by all instances, so every mic input channel logs under one source name.
        /// </summary>
        [NotNull] private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        /// <summary>
        /// Created first in the constructor; both the channel modifier and ViewViewAndReplaceDomain
        /// go through it.
        /// </summary>
        [NotNull] private readonly GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Held only as IDisposable, because this class needs it only to release it in Dispose.
        /// </summary>
        [NotNull] private readonly IDisposable micModeAutoReadOnlyHandler;
        /// <summary>
        /// Its context is exposed through the explicit IOwnable property.
        /// </summary>
        [NotNull] private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;

        /// <summary>
        /// The base constructor builds the domains first, so the parameter lookups in this body can
        /// find MicGain and MicMinus20Db.
        /// </summary>
        private ProcessInfoDirectoryManager(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            // The property is evaluated here, so the handler gets the mic gain parameter object
            // fetched at construction, while ConfigureMicGainRange is passed as a method group.
            gainAdjustmentHandler = new GainAdjustmentHandler(UpdateMemoryAndReplaceDomain,
                MicGain.ConfigureMicGainRange);

            // Must follow the handler's creation. It passes the MicMinus20Db switch, the value
            // -30f and null, fetching the switch once at this point.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(MicMinus20DbParameter, -30f, null);
            // Receives this while ownershipEnforcer is still unassigned, since the enforcer is
            // built on the next step.
            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);

            // Built after both gain handlers, just before the name refresh.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs last, once every field is set.
            RefreshName();
        }

        /// <summary>
        ///     Creates the channel drivers for the given slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        /// <param name="firstNumber">The first channel number, 1 by default.</param>
        [NotNull]
        public static ProcessInfoDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count,
            ushort firstNumber = 1)
        {
            // There is no slot check here. firstNumber 5 with count 4 gives drivers 5 to 8, and
            // count 0 gives an empty array.
            return Range(firstNumber, count).Select(n => new ProcessInfoDirectoryManager(slot, n)).ToArray();
        }

        /// <summary>
        /// Reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>Gets the name parameter.</summary>
        /// <value>The name parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter NameParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Name);

        /// <summary>Gets the label parameter.</summary>
        /// <value>The label parameter.</value>
        [PublicAPI]
        [NotNull]
        public override StringDeviceParameter LabelParameter =>
            GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Label);

        /// <summary>Gets the mic gain parameter.</summary>
        /// <value>The mic gain parameter.</value>
        [NotNull]
        internal GainDeviceParameter UpdateMemoryAndReplaceDomain =>
            GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.MicGain);

        /// <summary>
        /// Private, and read only by the constructor when it wires the channel gain modifier.
        /// </summary>
        [NotNull]
        private SwitchDeviceParameter MicMinus20DbParameter =>
            GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.MicMinus20Db);

        /// <summary>
        ///     Configures the available gain ranges through the adjustment handler.
        /// </summary>
        /// <param name="modeParameter">
        ///     The mode parameter passed on to the adjustment handler.
        /// </param>
        [UsedImplicitly]
        public void ViewViewAndReplaceDomain([NotNull] IntDeviceParameter modeParameter)
        {
            // Passes null as the first argument and the given mode parameter as the second to the
            // device-level configuration.
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, modeParameter);
        }

        /// <summary>
        /// Returns the shared static trace source.
        /// </summary>
        [NotNull] public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Fixed for every instance and never null here.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Cosine;

        /// <summary>
        /// The try/finally makes base.Dispose run even if releasing a handler throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Both releases sit inside the same try block, so if the first one throws, the second
            // is skipped, but the base is still disposed.
            try
            {
                // Managed handlers are released only on an explicit Dispose.
                if (disposing)
                {
                    // Released before the enforcer, the reverse of the order in which the
                    // constructor created them.
                    micModeAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Always reached, whatever happened in the try block.
                base.Dispose(disposing);
            }
        }
    }
}
