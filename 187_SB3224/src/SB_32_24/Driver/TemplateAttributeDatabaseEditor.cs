/*
 * Drives one analogue microphone/line input channel: the base constructor builds the channel's
 * parameters from its slot and index, and the constructor then binds them into a mic gain handler,
 * a line gain handler, a mic-mode handler and a local ownership enforcer. CreateChannels is the
 * only way to build instances, since the constructor is private. After every channel exists,
 * ConfigureGainCompensation hands both gain handlers the device-wide compensation parameter.
 * Dispose releases the mode handler and ownership enforcer before the base cleanup.
 */
namespace SB_32_24.Driver
{
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IDisposable = System.IDisposable;

    /// <summary>This class represents analogue mic input ch.</summary>
    internal sealed class AnalogueInputChannelDriver
                        : AudioInputChannel<AnalogueInputParameterId>,
                          ITransmittedChannel,
                          IOwnable
    {
        /// <summary>
        /// Couples the mic gain parameter with its compensation point so
        /// MicGain.ConfigureMicGainRange sets both ranges together.
        /// </summary>
        private readonly GainAdjustmentHandler micGainHandler;

        /// <summary>
        /// Kept only as IDisposable because the channel never calls it after construction; its one
        /// remaining use is being disposed in Dispose.
        /// </summary>
        private readonly IDisposable micModeHandler;

        /// <summary>
        /// Line-level counterpart of micGainHandler, built from the line gain parameter and its
        /// compensation point.
        /// </summary>
        private readonly GainAdjustmentHandler lineGainHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogueInputChannelDriver"/> class.
        /// </summary>
        /// <param name="slot">The slot for this channel.</param>
        /// <param name="index">Channel index.</param>
        private AnalogueInputChannelDriver(Slot slot, int index)
            : base(new AudioChannelDomainsBuilder(
                slot,
                index,
                (ushort)1,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            // The parameter getters used here assert non-null, so the base constructor must
            // already have created the MicGain and MicGainCompensationPoint parameters before this
            // body runs.
            this.micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { this.GainParameter, this.CompensatedGainParameter },
                MicGain.ConfigureMicGainRange);
            // Only the mic handler gets channel-level modifiers: the mute switch, -30 and null;
            // the device-level modifiers stay unset until ConfigureGainCompensation.
            this.micGainHandler.ConfigureChannelGainRangeModifiers(this.MuteParameter, -30, null);
            // Receives this channel so it can act on this channel's own parameters.
            this.micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            // No channel-level modifiers are configured for line gain, so mute has no effect on
            // this handler's range setup.
            this.lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { this.LineInParameter, this.CompensatedLineInParameter },
                LineGain.ConfigureLineGainRange);
            // Built after the handlers; the enforcer is what the explicit
            // IOwnable.OwnershipContext returns.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Called last so the name is refreshed once all parameters and handlers are in place.
            this.RefreshName();
        }

        /// <summary>
        /// Static, so every analogue input channel traces through the same source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Create and return a range array of
        /// <see cref="AnalogueInputChannelDriver"/>.
        /// </summary>
        /// <param name="slot">The slot for these channels.</param>
        /// <param name="count">number of entries in returned array.</param>
        /// <returns>array as specified by <paramref name="count"/> of newly
        /// created <see cref="AnalogueInputChannelDriver"/>.</returns>
        public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Indices start at 1: a count of 4 builds channels 1, 2, 3 and 4, and a count of 0
            // yields an empty array that still satisfies both assertions.
            AnalogueInputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(index => new AnalogueInputChannelDriver(slot, index)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // Each element comes from a constructor call, so a null entry could only appear if the
            // construction path changed.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <inheritdoc/>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Gets the channel name parameter.
        /// </summary>
        /// <value>Name parameter</value>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looks the parameter up by id on each get rather than caching it.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel label parameter.
        /// </summary>
        /// <value>Label parameter</value>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel Gain parameter.
        /// </summary>
        /// <value>Gain parameter.</value>
        internal GainDeviceParameter GainParameter
        {
            get
            {
                // Backed by the MicGain id; internal so other driver code can reach it, unlike the
                // private compensation point.
                GainDeviceParameter returnValue = this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.MicGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel compensated Gain parameter.
        /// </summary>
        /// <value>Compensated Gain parameter.</value>
        private CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                // Second member of the mic gain handler's parameter list.
                CompensatedGainDeviceParameter returnValue = this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.MicGainCompensationPoint);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets mute parameter.
        /// </summary>
        /// <value>mute.</value>
        private SwitchDeviceParameter MuteParameter
        {
            get
            {
                // Passed to the mic gain handler as a channel-level modifier in the constructor.
                SwitchDeviceParameter returnValue = this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Mute);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel LineIn_dB parameter.
        /// </summary>
        /// <value>LineIn_dB parameter.</value>
        internal GainDeviceParameter LineInParameter
        {
            get
            {
                // Backed by the LineGain id and paired with its compensation point in
                // lineGainHandler.
                GainDeviceParameter returnValue = this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel compensated LineIn_dB parameter.
        /// </summary>
        /// <value>Compensated LineIn_dB parameter.</value>
        private CompensatedGainDeviceParameter CompensatedLineInParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.LineGainCompensationPoint);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the ChannelReset parameter.
        /// </summary>
        /// <value>ChannelReset parameter</value>
        public ResetGainCompensationDeviceParameter BuildMenuItemAndExtractControl
        {
            get
            {
                // Reads the Mode value on every get: Mic returns the mic reset parameter, and any
                // other mode returns the line reset parameter, so two reads can return different
                // parameters if the mode changes between them.
                ResetGainCompensationDeviceParameter returnValue = (AnalogueInputMode)this.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode).Value == AnalogueInputMode.Mic
                                                            ? this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetMicGainCompensation)
                                                            : this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetLineGainCompensation);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Set up gain compensation(do it after all channels constructed).
        /// </summary>
        /// <param name="gainCompensation">Gain compensation parameter.</param>
        public void ConfigureGainCompensation(IntDeviceParameter gainCompensation)
        {
            // Must be called once all channels have been constructed, because every channel shares
            // this one device parameter.
            PriroraAssert.Assert(gainCompensation != null);
            // Both handlers receive the same device-wide parameter as their second modifier, with
            // the first left null.
            this.micGainHandler.ConfigureDeviceGainRangeModifiers(null, gainCompensation);
            this.lineGainHandler.ConfigureDeviceGainRangeModifiers(null, gainCompensation);
        }

        /// <inheritdoc/>
        public override SeverityTraceSource Trace => traceSource;

        /// <inheritdoc/>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.AnalogueInputChannel;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose still runs if disposing a handler throws.
            try
            {
                // Owned objects are released only on an explicit Dispose, not on the finalizer
                // path.
                if (disposing)
                {
                    // The gain handlers are not disposed here; only the mode handler and ownership
                    // enforcer are.
                    this.micModeHandler.Dispose();
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The channel's overload flags: its signal overload flag and the latched clip flags before
        /// and after gain compensation.
        /// </summary>
        public IEnumerable<PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>> OverloadFlagParameters => new PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[]
        {
            SignalOverloadFlagParameter,
            GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.UncompensatedSignalClipFlag),
            GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.CompensatedSignalClipFlag)
        };

        /// <summary>
        /// Keeps these parameter names apart from the "SB_32_24.DigitalInput." and
        /// "SB_32_24.CompensatedAnalogueInput." prefixes used by the other input drivers.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_32_24.AnalogueInput.";
    }
}
