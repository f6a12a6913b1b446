/*
 * Presents one analogue input channel of a slot as device parameters: power, input mode,
 * microphone and line gain with their compensation points, pad, overload and phantom-power-lock
 * flags, and names. The static factory builds one driver for each id in a consecutive range.
 * Snapshot calls made through the non-generic interface are passed on to the generic interface
 * keyed by AnalogueInputParameterId, which works on the enumerated parameter collection.
 * GainParameter reads the current mode to choose between the microphone and line reset-gain
 * parameters. Disposal releases the read-only handler and the ownership enforcer before the base
 * class is disposed.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed partial class AnalogueInputChannelDriver :
        AudioInputChannel,
        ITransmittedChannel,
        IOwnable,
        ISnapshottable<AnalogueInputParameterId>,
        PRIRORA.IODevice.Snapshotting.ISnapshottable
    {
        /// <summary>
        /// Builder handed out unchanged by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_reliableRenraTroDeviceParametersBuilder;
        private SwitchDeviceParameter m_power;
        private AnalogueInputModeDeviceParameter m_modeParameter;
        private SignalOverloadFlagDeviceParameter m_overloadParameter;
        private LatchingFlagDeviceParameter m_phantomPowerLockFlag;
        private ResetGainCompensationDeviceParameter m_micResetGainParameter;
        private ResetGainCompensationDeviceParameter m_lineResetGainParameter;
        /// <summary>
        /// The microphone and line compensators both receive the same gain-range parameter in
        /// ConfigureGainRangeModifiers.
        /// </summary>
        private GainAdjustmentHandler m_micGaincompensator;
        private MicModeAutoReadOnlyHandler m_micModeAutoReadOnlyHandler;
        private GainAdjustmentHandler m_lineGaincompensator;
        /// <summary>
        /// Supplies the ownership context for IOwnable and is disposed with the channel.
        /// </summary>
        private LocalOwnershipEnforcer m_ownershipEnforcer;
        /// <summary>
        /// Collection that the generic snapshot interface exposes as the set of parameters to
        /// capture and restore.
        /// </summary>
        private EnumeratedParametersCollection<AnalogueInputParameterId> m_parametersCollection;
        private StringDeviceParameter m_defaultName;
        private StringDeviceParameter m_name;
        private GainDeviceParameter m_micGainParameter;
        private CompensatedGainDeviceParameter m_micCompensatedGainParameter;
        private SwitchDeviceParameter m_padParameter;
        private GainDeviceParameter m_lineGainParameter;
        private CompensatedGainDeviceParameter m_lineCompensatedGainParameter;

        /// <summary>
        /// A single static trace source, shared by every instance and returned by Trace.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

        #region Object Construction

        /// <summary>
        /// Enumerable.Range yields firstId through firstId + count - 1, so firstId 4 and count 3
        /// give channels 4, 5 and 6, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueInputChannelDriver[] Create(
            PRIRORA.SolraLor.Domains.Slot slot,
            ushort firstId,
            ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            AnalogueInputChannelDriver[] returnValue = Enumerable.Range(firstId, count)
                .Select(id => new AnalogueInputChannelDriver(slot, id)).ToArray();
            // Checks that exactly one driver was built per requested id and that no entry is null.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, i => i != null), "One or more result entries are null.");
            return returnValue;
        }

        #endregion

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext
        {
            // The null-conditional access yields null instead of throwing when no enforcer is set.
            get { return m_ownershipEnforcer?.OwnershipContext; }
        }

        #endregion

		public BoolDeviceParameter<bool> PowerParameter
		{
			get { return m_power;}
		}

        public EnumDeviceParameter<AnalogueInputMode> ModeParameter
        {
            get { return m_modeParameter; }
        }

        /// <summary>
        /// Prefix placed in front of this channel type's parameter names.
        /// </summary>
        protected override string ParameterNamePrefix
        {
            get { return "SB_16_12.AnalogueInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_reliableRenraTroDeviceParametersBuilder;
        }

        #region IODevice.Snapshotting.ISnapshottable<AnalogueInputParameterId> Members

        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters
        {
            get { return m_parametersCollection; }
        }

        #endregion

        #region IODevice.Snapshotting.ISnapshottable Members

        System.Collections.Generic.Dictionary<object, object> PRIRORA.IODevice.Snapshotting.ISnapshottable.TakeSnapshot()
        {
            // The cast to the generic interface always succeeds, because this class implements it,
            // so both snapshot entry points share one implementation.
            return (this as ISnapshottable<AnalogueInputParameterId>).TakeSnapshot();
        }

        bool PRIRORA.IODevice.Snapshotting.ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return (this as ISnapshottable<AnalogueInputParameterId>).ApplySnapshot(snapshot);
        }

        #endregion

        public override StringDeviceParameter DefaultNameParameter
        {
            get { return m_defaultName; }
        }

        public override StringDeviceParameter NameParameter
        {
            get { return m_name; }
        }

        internal GainDeviceParameter MicGainParameter
        {
            get { return m_micGainParameter; }
            private set { m_micGainParameter = value; }
        }

        private CompensatedGainDeviceParameter MicGainCompensationPointParameter
        {
            get { return m_micCompensatedGainParameter; }
            set { m_micCompensatedGainParameter = value; }
        }

        private SwitchDeviceParameter PadParameter
        {
            get { return m_padParameter; }
            set { m_padParameter = value; }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get { return m_lineGainParameter; }
            private set { m_lineGainParameter = value; }
        }

        private CompensatedGainDeviceParameter LineGainCompensationPointParameter
        {
            get { return m_lineCompensatedGainParameter; }
            set { m_lineCompensatedGainParameter = value; }
        }

        /// <summary>
        /// Returns the object that represents the gain parameter for the current analogue input mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter GainParameter
        {
            get
            {
                // The mode parameter is read through the base DeviceParameter's untyped Value and
                // cast to AnalogueInputMode; Microphone selects the microphone reset-gain
                // parameter, and every other mode selects the line one.
                var returnValue = (AnalogueInputMode)((DeviceParameter)m_modeParameter).Value == AnalogueInputMode.Microphone ? m_micResetGainParameter : m_lineResetGainParameter;
                // Fails the assertion if the parameter chosen for the current mode is null.
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public void ConfigureGainRangeModifiers(IntDeviceParameter gainRangeParameter)
        {
            PriroraAssert.Assert(gainRangeParameter != null);
            // Null is passed as the first argument, and the same range parameter goes to both
            // compensators, so microphone and line gain follow one range setting.
            m_micGaincompensator.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
            m_lineGaincompensator.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
        }

        public System.Collections.Generic.IEnumerable<BoolDeviceParameter<bool>> FlagParameters
        {
            get
            {
                // Each call builds a new array, with the overload flag first and the
                // phantom-power-lock flag second.
                return new BoolDeviceParameter<bool>[]
                {
                            m_overloadParameter,
                            m_phantomPowerLockFlag,
                };
            }
        }

        public override SeverityTraceSource Trace
        {
            get { return s_trace; }
        }

        public override DomainId? OwnershipDomainId
        {
            // Always reports the NetworkConsumer domain, whatever the channel's state.
            get { return DomainId.NetworkConsumer; }
        }

        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even if disposing a handler throws; the
            // handlers are disposed only when disposing is true.
            try
            {
                if (disposing)
                {
                    m_micModeAutoReadOnlyHandler.Dispose();
                    m_ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
