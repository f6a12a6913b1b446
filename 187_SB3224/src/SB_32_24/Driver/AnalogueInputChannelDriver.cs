/*
 * Models one mono analogue input channel of a slot, created only through CreateChannels, which
 * makes one driver per consecutive channel number. Phantom power, input mode, mic and line gain,
 * pad, gain-compensation reset and overload flags are held as parameter objects in private fields
 * and exposed through properties. Snapshot calls made through ISnapshottable are passed on to the
 * instance's own TakeSnapshot and ApplySnapshot. The IOwnable context comes from the ownership
 * enforcer, and Dispose releases the enforcer and the mic-mode handler before the base class
 * cleans up.
 */
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.HardwareSpecific.Notifications;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Routing;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>
    {
        #region Instance Management

        /// <summary>
        /// The constructor is private, so the static factory is the only way to build a driver; the
        /// domains builder binds the channel to its slot and number as a mono input.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1,IoStyle.MonoInput))
        {
        }

        /// <summary>
        /// Channel numbers run from firstNumber to firstNumber + count - 1; for example,
        /// firstNumber 5 and count 3 give channels 5, 6 and 7, and count 0 gives an empty array.
        /// Both ushort values widen to int, so the range cannot overflow Enumerable.Range.
        /// </summary>
        public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort firstNumber, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var result = Enumerable.Range(firstNumber, count)
                                   .Select(i => new AnalogueInputChannelDriver(slot, i))
                                   .ToArray();

            // These postconditions follow from Range and Select, which yield exactly count new
            // instances and none of them null.
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, s => s != null), "One or more result entries are null.");

            return result;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// This is an explicit IOwnable member that returns null while no ownership enforcer
        /// exists, so callers must accept a null context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer != null ? ownershipEnforcer.OwnershipContext : null; }
        }

        public BoolDeviceParameter<bool> PhantomPowerParameter
        {
            get { return phantomPowerParameter; }
        }

        public EnumDeviceParameter<AnalogueInputMode> ModeParameter
        {
            get { return modeParameter; }
        }

        protected override string ParameterNamePrefix
        {
            get { return "SB_32_24.AnalogueInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }

        #region ISnapshottable Members

        /// <summary>
        /// The explicit ISnapshottable members below expose the stored parameter collection and
        /// pass TakeSnapshot and ApplySnapshot on to the instance.
        /// </summary>
        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters
        {
            get { return snapshotParameters; }
        }

        System.Collections.Generic.Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        #endregion

        #region Parameters

        public override StringDeviceParameter DefaultNameParameter
        {
            get { return defaultNameParameter; }
        }

        public override StringDeviceParameter NameParameter
        {
            get { return nameParameter; }
        }

        /// <summary>
        /// Mic and line gain each pair with their own compensation-point parameter, and only this
        /// class can assign them.
        /// </summary>
        internal GainDeviceParameter MicGainParameter { get; private set; }
        private CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }
        private SwitchDeviceParameter PadParameter { get; set; }

        internal GainDeviceParameter LineGainParameter { get; private set; }
        private CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // The reset parameter follows the current mode: Mic selects the mic reset, and
                // every other mode selects the line reset. The assert fires if the chosen field
                // was never set.
                var result = (AnalogueInputMode)modeParameter.Value == AnalogueInputMode.Mic
                                 ? micGainCompensationResetParameter
                                 : lineGainCompensationResetParameter;
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// The same maximum modifier goes to both the mic and line handlers with no minimum, so
        /// both handlers must exist before this is called.
        /// </summary>
        public void ConfigureLineCompensationModifier(IntDeviceParameter maxLineCompensationModifier)
        {
            PriroraAssert.Assert(maxLineCompensationModifier != null);
            micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(minLineCompensationModifierParameter: null,
                                                       maxLineCompensationModifierParameter: maxLineCompensationModifier);
            lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(minLineCompensationModifierParameter: null,
                                                      maxLineCompensationModifierParameter: maxLineCompensationModifier);
        }

        #region Flags

        public System.Collections.Generic.IEnumerable<BoolDeviceParameter<bool>> FlagParameters
        {
            // A new two-element array is built on every get, always in the order overload flag,
            // then latching flag.
            get { return new BoolDeviceParameter<bool>[]{signalOverloadFlagParameter, latchingFlagParameter }; }        
        }

        #endregion

        #endregion

        #endregion

        #region Instance State

        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        #endregion

        #region Static Resources

        // Defining/initialising the trace as shown ensures that it will appear under that name in the trace files.
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

        #endregion

        #region Components

        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        private SwitchDeviceParameter phantomPowerParameter;
        private AnalogueInputModeDeviceParameter modeParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadFlagParameter;
        private LatchingFlagDeviceParameter latchingFlagParameter;
        private ResetGainCompensationDeviceParameter micGainCompensationResetParameter;
        private ResetGainCompensationDeviceParameter lineGainCompensationResetParameter;
        private GainAdjustmentHandler micGainAdjustmentHandler;
        private MicModeAutoReadOnlyHandler micModeAutoReadOnlyHandler;
        private GainAdjustmentHandler lineGainAdjustmentHandler;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        /// <summary>
        /// Gain is always the ownership domain reported for this channel.
        /// </summary>
        public override System.Nullable<PRIRORA.WelveZo.Ownership.DomainId> OwnershipDomainId
        {
            get { return new System.Nullable<PRIRORA.WelveZo.Ownership.DomainId>(PRIRORA.WelveZo.Ownership.DomainId.Gain); }
        }

        /// <summary>
        /// Releases all resource used by this <see cref="AnalogueInputChannelDriver"/> object.
        /// </summary>
        /// <param name="disposing">True if called by
        /// <see cref="System.IDisposable.Dispose"/>; false if called as part of the object destructor
        /// process.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if one of the handler disposals
            // throws.
            try
            {
                if (disposing)
                {
                    // There is no null check here, so both the mic-mode handler and the ownership
                    // enforcer must be assigned before Dispose(true) runs.
                    micModeAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

    }
}
