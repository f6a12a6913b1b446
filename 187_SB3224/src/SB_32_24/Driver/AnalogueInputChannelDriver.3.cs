/*
 * Models one analogue receiving audio channel on a slot and exposes its device parameters, gain
 * handlers and ownership state to the driver framework. Instances come only from CreateChannels,
 * which builds one driver per consecutive channel number. Most members return objects held in
 * fields. ResetGainCompensationParameter instead picks the mic or line variant from the current
 * input mode. Snapshot calls arriving through the interfaces are passed on to TakeSnapshot and
 * ApplySnapshot resolved on the class. Dispose releases the auto read-only handler and the
 * ownership enforcer before the base class.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>, ISnapshottable
	{
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

		IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
		SwitchDeviceParameter phantomPowerParameter;
		AnalogueInputModeDeviceParameter inputModeParameter;
		SignalOverloadFlagDeviceParameter signalOverloadFlagParameter;
		LatchingFlagDeviceParameter latchingFlagParameter;
		ResetGainCompensationDeviceParameter micResetGainCompensationParameter;
		ResetGainCompensationDeviceParameter lineResetGainCompensationParameter;
		GainAdjustmentHandler micGainAdjustmentHandler;
		MicModeAutoReadOnlyHandler micModeAutoReadOnlyHandler;
		GainAdjustmentHandler lineGainAdjustmentHandler;
		LocalOwnershipEnforcer localOwnershipEnforcer;
		EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
		StringDeviceParameter nameParameter;
		StringDeviceParameter labelParameter;

		/// <summary>
		/// Builds count drivers numbered upward from firstChannel, all on the same slot. For
		/// example, firstChannel 4 and count 3 gives channels 4, 5 and 6, and count 0 gives an
		/// empty array. Both arguments are ushort, so the range cannot pass int.MaxValue.
		/// </summary>
		public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort firstChannel, ushort count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");
			AnalogueInputChannelDriver[] result = Enumerable.Range(firstChannel, count).Select(channel => new AnalogueInputChannelDriver(slot, channel)).ToArray();
			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, driver => driver != null), "One or more result entries are null.");
			return result;
		}

		/// <summary>
		/// This constructor is private, so instances come only from CreateChannels. The domains
		/// builder is told this channel receives audio, whereas the output driver passes
		/// Transmitter.
		/// </summary>
		AnalogueInputChannelDriver(Slot slot, int channel)
			: base(new AudioChannelDomainsBuilder(slot, channel, 1, RoutingAssignerArgs.IoStyle.Receiver))
		{
		}

		/// <summary>
		/// Yields null rather than throwing when no local ownership enforcer is held.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext => localOwnershipEnforcer?.OwnershipContext;

		public BoolDeviceParameter<bool> PhantomPowerParameter => phantomPowerParameter;

		public EnumDeviceParameter<AnalogueInputMode> InputModeParameter => inputModeParameter;

		protected override string ParameterNamePrefix => "SB_32_24.AnalogueInput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroDeviceParametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters
		{
			get { return snapshotParameters; }
		}

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// this.TakeSnapshot cannot bind to the explicit interface member, so this call reaches
			// a different TakeSnapshot and does not recurse. The same holds for ApplySnapshot
			// below.
			return this.TakeSnapshot();
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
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

		public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
		{
			get
			{
				// Mic mode selects the mic reset parameter, and every other mode falls through to
				// the line one. The assert flags a null choice.
				ResetGainCompensationDeviceParameter parameter = (AnalogueInputMode)inputModeParameter.Value == AnalogueInputMode.Mic ? micResetGainCompensationParameter : lineResetGainCompensationParameter;
				PriroraAssert.Assert(parameter != null);
				return parameter;
			}
		}

		public void ConfigureGainRangeModifiers(IntDeviceParameter gainOffsetParameter)
		{
			PriroraAssert.Assert(gainOffsetParameter != null);

			// The same offset parameter feeds both the mic and line handlers, with null passed as
			// the first modifier, so both gain paths take their range modifier from one shared
			// source.
			micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffsetParameter);
			lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffsetParameter);
		}

		public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
		{
			get
			{
				// A new two-element array is built on every read, with the overload flag always
				// before the latching flag.
				return new BoolDeviceParameter<bool>[] { signalOverloadFlagParameter, latchingFlagParameter };
			}
		}

		public override SeverityTraceSource Trace => traceSource;

		public override DomainId? OwnershipDomainId => DomainId.Patcher;

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Managed members are released only when disposing is true, and the auto
					// read-only handler goes before the ownership enforcer. The finally block
					// makes sure base.Dispose still runs if either of these throws.
					micModeAutoReadOnlyHandler.Dispose();
					localOwnershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
