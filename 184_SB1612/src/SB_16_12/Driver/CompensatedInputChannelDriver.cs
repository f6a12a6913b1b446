/*
 * Presents one compensated analogue input channel of a slot as device parameters: power,
 * microphone and line gain with their compensation points, pad, overload and phantom-power-lock
 * flags, and names, under its own parameter-name prefix. The static factory builds one driver for
 * each id in a consecutive range. ConfigureGainRangeModifiers gives one gain-range parameter to
 * both the microphone and the line gain compensator, so both follow the same range setting. The
 * class declares no snapshot or ownership interface and no Dispose override, and it has no mode
 * parameter for choosing between microphone and line gain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed partial class CompensatedInputChannelDriver :
        AudioInputChannel,
        ITransmittedChannel
    {
        /// <summary>
        /// Builder handed out unchanged by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_reliableRenraTroDeviceParametersBuilder;
        private SwitchDeviceParameter m_power;
        private SignalOverloadFlagDeviceParameter m_overloadParameter;
        private LatchingFlagDeviceParameter m_phantomPowerLockFlag;
        private GainAdjustmentHandler m_micGaincompensator;
        private GainAdjustmentHandler m_lineGaincompensator;
        private StringDeviceParameter m_defaultName;
        private StringDeviceParameter m_name;
        private GainDeviceParameter m_micGainParameter;
        private CompensatedGainDeviceParameter m_micCompensatedGainParameter;
        private SwitchDeviceParameter m_padParameter;
        private GainDeviceParameter m_lineGainParameter;
        private CompensatedGainDeviceParameter m_lineCompensatedGainParameter;

        /// <summary>
        /// A single static trace source, shared by every compensated input instance and returned by
        /// Trace.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");

        #region Object Construction

        /// <summary>
        /// Enumerable.Range yields firstId through firstId + count - 1, so firstId 8 and count 4
        /// give channels 8 to 11, and count 0 gives an empty array.
        /// </summary>
        public static CompensatedInputChannelDriver[] Create(
            PRIRORA.SolraLor.Domains.Slot slot,
            ushort firstId,
            ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(firstId, count)
                .Select(id => new CompensatedInputChannelDriver(slot, id)).ToArray();
            // Checks that one driver was built per requested id and that no entry is null.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, i => i != null), "One or more result entries are null.");
            return returnValue;
        }

        #endregion

		public BoolDeviceParameter<bool> PowerParameter
		{
			get { return m_power;}
		}

        protected override string ParameterNamePrefix
        {
            // Differs from the plain analogue input prefix, so parameter names of the two channel
            // types stay distinct.
            get { return "SB_16_12.CompensatedAnalogueInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_reliableRenraTroDeviceParametersBuilder;
        }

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

        public void ConfigureGainRangeModifiers(IntDeviceParameter gainRangeParameter)
        {
            PriroraAssert.Assert(gainRangeParameter != null);
            // Null is passed as the first argument, and the same range parameter goes to both
            // compensators.
            m_micGaincompensator.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
            m_lineGaincompensator.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
        }

        public override DomainId? OwnershipDomainId
        {
            // Always reports the NetworkConsumer domain.
            get { return DomainId.NetworkConsumer; }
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
    }
}
