/*
 * Models one compensated analogue receiving channel on a slot, created in consecutive runs by
 * CreateChannels on the compensated variant of the channel domains builder. Phantom power, mic and
 * line gain, compensation point, pad and flag parameters are held in fields and exposed as
 * properties. A single gain offset parameter drives both the mic and line gain adjustment
 * handlers. Compared with the plain analogue input driver, this class has no input mode, snapshot
 * support, ownership enforcer or Dispose override.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	internal sealed class CompensatedInputChannelDriver : AudioInputChannel, ITransmittedChannel
	{
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

		IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
		SwitchDeviceParameter phantomPowerParameter;
		SignalOverloadFlagDeviceParameter signalOverloadFlagParameter;
		LatchingFlagDeviceParameter latchingFlagParameter;
		GainAdjustmentHandler micGainAdjustmentHandler;
		GainAdjustmentHandler lineGainAdjustmentHandler;
		StringDeviceParameter nameParameter;
		StringDeviceParameter labelParameter;

		public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort firstChannel, ushort count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");
			// Channel numbers run upward from firstChannel, one driver each. A count of 0 yields
			// an empty array, and the asserts then hold trivially.
			CompensatedInputChannelDriver[] result = Enumerable.Range(firstChannel, count).Select(channel => new CompensatedInputChannelDriver(slot, channel)).ToArray();
			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, driver => driver != null), "One or more result entries are null.");
			return result;
		}

		/// <summary>
		/// This constructor is private, so instances come only from CreateChannels. The compensated
		/// domains builder with Receiver style sets this up as an incoming channel.
		/// </summary>
		CompensatedInputChannelDriver(Slot slot, int channel)
			: base(new CompensatedAudioChannelDomainsBuilder(slot, channel, 1,  RoutingAssignerArgs.IoStyle.Receiver))
		{
		}

		public BoolDeviceParameter<bool> PhantomPowerParameter => phantomPowerParameter;

		protected override string ParameterNamePrefix => "SB_32_24.CompensatedAnalogueInput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroDeviceParametersBuilder;
		}

		public override StringDeviceParameter NameParameter => nameParameter;

		public override StringDeviceParameter LabelParameter => labelParameter;

		internal GainDeviceParameter MicGainParameter
		{
			get => micGainParameter;
			private set => micGainParameter = value;
		}

		GainDeviceParameter micGainParameter;

		CompensatedGainDeviceParameter MicGainCompensationPointParameter
		{
			get => micGainCompensationPointParameter;
			set => micGainCompensationPointParameter = value;
		}
		CompensatedGainDeviceParameter micGainCompensationPointParameter;

		SwitchDeviceParameter PadParameter
		{
			get => padParameter;
			set => padParameter = value;
		}

		SwitchDeviceParameter padParameter;

		internal GainDeviceParameter LineGainParameter
		{
			get => lineGainParameter;
			private set => lineGainParameter = value;
		}

		GainDeviceParameter lineGainParameter;

		CompensatedGainDeviceParameter LineGainCompensationPointParameter
		{
			get => lineGainCompensationPointParameter;
			set => lineGainCompensationPointParameter = value;
		}

		CompensatedGainDeviceParameter lineGainCompensationPointParameter;

		public void ConfigureGainRangeModifiers(IntDeviceParameter gainOffsetParameter)
		{
			PriroraAssert.Assert(gainOffsetParameter != null);

			// Both handlers receive null as the first modifier and the same offset parameter as
			// the second, so mic and line gain share one offset source.
			micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffsetParameter);
			lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffsetParameter);
		}

		/// <summary>
		/// Ownership is always placed in the Patcher domain, whatever the channel number.
		/// </summary>
		public override DomainId? OwnershipDomainId => DomainId.Patcher;

		public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
		{
			get
			{
				// Returns a fresh two-element array on each read, with the overload flag first and
				// the latching flag second.
				return new BoolDeviceParameter<bool>[] { signalOverloadFlagParameter, latchingFlagParameter };
			}
		}
		public override SeverityTraceSource Trace => traceSource;
	}
}
