/*
 * Builds and exposes the parameters of one analogue input channel on a slot, with one driver per
 * channel index. CreateRange makes a driver for each index in a contiguous range, and each
 * driver's base is built from a single-channel domain builder with the Analogue IO style.
 * GainCompensationParameter reads the current input mode on each call and returns either the mic
 * or the line reset-compensation parameter. The mic and line gain handlers share one analogue
 * input control, which UpdateGainRangeLimiters supplies. The explicit snapshot members forward to
 * the instance's own snapshot methods, and Dispose releases the mic-mode handler and ownership
 * enforcer before the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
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
	/// <summary>
	/// Driver class for Switchblade 32-24 AnalogueInput channels.
	/// </summary>
	internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters m_renraTroDeviceParametersBuilder;
		private SwitchDeviceParameter m_flashMode;
		private AnalogueInputModeDeviceParameter m_analogueInputMode;
		private SignalOverloadFlagDeviceParameter m_micPad;
		private LatchingFlagDeviceParameter m_micPhantom;
		private ResetGainCompensationDeviceParameter m_micGainCompensation;
		private ResetGainCompensationDeviceParameter m_lineGainCompensation;
		private GainAdjustmentHandler m_micGainAdjustmentHandler;
		private MicModeAutoReadOnlyHandler m_micModeAutoReadOnlyHandler;
		private GainAdjustmentHandler m_lineGainAdjustmentHandler;
		private LocalOwnershipEnforcer m_ownershipEnforcer;
		private EnumeratedParametersCollection<AnalogueInputParameterId> m_SnapshotParameters;
		private StringDeviceParameter m_name;
		private StringDeviceParameter m_label;

		private AnalogueInputChannelDriver(Slot slot, int channelIndex) : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Analogue))
		{
		}

		private static readonly SeverityTraceSource ms_trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

		public static AnalogueInputChannelDriver[] CreateRange(Slot slot, ushort offset, ushort count)
		{
			// Wraps slot in an anonymous object, and the Select lambda below reads slot from it.
			var driver = new
			{
				slot //Closures will have to put this in an object...
			};

			PriroraAssert.Assert(driver.slot != null, "slot != null");

			// Enumerable.Range yields count consecutive indices starting at offset, so offset 8
			// and count 4 give channels 8, 9, 10 and 11; a count of zero gives an empty array.
			var result = Enumerable.Range(offset, count).Select(channelIndex => new AnalogueInputChannelDriver(driver.slot, channelIndex)).ToArray();

			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, x => x != null), "One or more result entries are null.");
			return result;
		}

		/// <summary>
		/// Yields null when no ownership enforcer is held, instead of throwing.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext => m_ownershipEnforcer?.OwnershipContext;

		/// <summary>
		/// (Nullable) Parameter which cycles the built-in LED's between Meter mode and "Switchblade devices" identification mode.
		/// </summary>
		public BoolDeviceParameter<bool> IdentTestAnalogueInputParameter => m_flashMode;

		/// <summary>
		/// (Nullable) Parameter which selects between "Analogue Mic in" and "Analogue Line in" mode.
		/// </summary>
		public EnumDeviceParameter<AnalogueInputMode> AnalogueInputModeParameter => m_analogueInputMode;

		protected override string ParameterNamePrefix => "SB_32_24.AnalogueInput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => m_renraTroDeviceParametersBuilder;

		EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => m_SnapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// Explicit interface members cannot be reached through this, so this call binds to an
			// inherited or extension TakeSnapshot and does not recurse into this method.
			return this.TakeSnapshot();
		}
		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
		}

		/// <summary>
		/// (Nullable) Parameter which controls the user assigned channel name.
		/// </summary>
		public override StringDeviceParameter NameParameter => m_name;
		public override StringDeviceParameter LabelParameter => m_label;

		internal GainDeviceParameter MicGainParameter { get; private set; }
		CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }
		SwitchDeviceParameter PadParameter { get; set; }

		internal GainDeviceParameter LineGainParameter { get; private set; }
		CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

		/// <summary>
		/// (Nullable) Parameter to allow mic/line gain adjustment to be reset.
		/// </summary>
		public ResetGainCompensationDeviceParameter GainCompensationParameter
		{
			get
			{
				// Only Mic selects the mic compensation parameter; every other mode value selects
				// the line one. This reads the mode parameter's Value, so it throws if that
				// parameter is null.
				var result = (AnalogueInputMode)this.AnalogueInputModeParameter.Value == AnalogueInputMode.Mic ?
					m_micGainCompensation :
					m_lineGainCompensation;
				PriroraAssert.Assert(result != null);
				return result;
			}
		}

		/// <summary>
		/// Configures the mic and line gain range modifiers against the shared analogue input control.
		/// </summary>
		/// <param name="analogueInputControlParameter">Parameter holding shared analogue input control that these gains are relative to.</param>
		public void UpdateGainRangeLimiters(IntDeviceParameter analogueInputControlParameter)
		{
			// Both handlers below are bound to this one control parameter, so the mic and line
			// gain ranges are always limited relative to the same shared setting.
			PriroraAssert.Assert(analogueInputControlParameter != null);

			// Passes a null increment-scale parameter, so no scale switch modifies either gain
			// range.
			m_micGainAdjustmentHandler
				.ConfigureDeviceGainRangeModifiers(
					default(SwitchDeviceParameter) /*gainIncrementScaleParameter*/,
					analogueInputControlParameter
					);
			m_lineGainAdjustmentHandler
				.ConfigureDeviceGainRangeModifiers(
					default(SwitchDeviceParameter) /*gainIncrementScaleParameter*/,
					analogueInputControlParameter
					);
		}

		/// <summary>
		/// Allocates a new two-entry array on each read, with pad first and phantom second; either
		/// entry may be null.
		/// </summary>
		public IEnumerable<BoolDeviceParameter<bool>> AnalogueInputControlParameters => new BoolDeviceParameter<bool>[] { m_micPad, m_micPhantom };

		public override SeverityTraceSource Trace => ms_trace;

		public override DomainId? OwnershipDomainId => DomainId.AnalogueInput;

		protected override void Dispose(bool disposing)
		{
			// The finally block lets base.Dispose run even if one of the handler disposals throws.
			try
			{
				// The handlers are disposed only on an explicit Dispose, not on the finalizer
				// path.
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
