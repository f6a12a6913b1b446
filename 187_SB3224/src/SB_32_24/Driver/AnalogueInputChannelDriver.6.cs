using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using AnalogueInputMode = PRIRORA.WelveZo.AnalogueInputMode;

namespace SB_32_24.Driver
{
	/// <summary>
	///     Represents an analogue input channel.
	/// </summary>
	internal sealed class AnalogueInputChannelDriver :
		AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

		private readonly GainAdjustmentHandler inputGainAdjustmentHandler;
		private readonly GainAdjustmentHandler lineGainAdjustmentHandler;

		private readonly IDisposable micModeAutoReadOnlyHandler;
		private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> localOwnershipEnforcer;

		private AnalogueInputChannelDriver(Slot tx, int n)
			: base(new AudioChannelDomainsBuilder(tx, n, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Multicast))
		{
			// Each handler owns a gain and trim pair, so range changes to one parameter are
			// applied to its partner as well; the mic pair and the line pair are kept separate so
			// that their ranges can differ.
			inputGainAdjustmentHandler =
				new GainAdjustmentHandler(
					new List<DecibelValueDeviceParameter> {InputGainParameter, InputTrimParameter},
					MicGain.ConfigureMicGainRange);

			// The lock mode switch changes the mic gain range by -30 dB at channel level; the
			// device-wide modifier is left null here and is supplied later by ConfigureGainRange.
			inputGainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
				LockModeSwitchParameter, -30f, null
			);

			// Kept as an IDisposable so that Dispose can release it; it has to be disposed before
			// the base channel is torn down.
			micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

			lineGainAdjustmentHandler =
				new GainAdjustmentHandler(
					new List<DecibelValueDeviceParameter> {LineGainParameter, LineTrimParameter},
					LineGain.ConfigureLineGainRange);

			// Built after both gain handlers, because the parameters it enforces must already
			// exist.
			localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer();

			// Called last, so that the name is refreshed only once every parameter and handler has
			// been set up.
			RefreshName();
		}

		/// <summary>
		///     Configures the range of all gain settings based on the supplied parameter.
		/// </summary>
		/// <param name="gainRangeParameter">
		///     <see cref="IntDeviceParameter" /> containing the current gain range settings for this driver.
		/// </param>
		public void ConfigureGainRange(IntDeviceParameter gainRangeParameter)
		{
			// The channel-level modifier passed to the handlers is null, so a null range parameter
			// would leave the device-level modifier with nothing to act on.
			PriroraAssert.Assert(gainRangeParameter != null);
			// Both the mic and line pairs follow the same device gain range, so both handlers must
			// be updated together.
			inputGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
			lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
		}

		/// <summary>
		///     Build a set of <see cref="AnalogueInputChannelDriver" /> for a device.
		/// </summary>
		/// <param name="tx">Tx slot.</param>
		/// <param name="count">Number of channels to create.</param>
		public static AnalogueInputChannelDriver[] BuildChannelSet(Slot tx, ushort count)
		{
			var slot = tx;
			PriroraAssert.Assert(slot != null, "slot != null");
			// Channel numbers are 1-based, so a count of 4 yields channels 1 to 4; a count of 0
			// gives an empty array.
			var tempResult = Enumerable.Range(1, count)
				.Select(n => new AnalogueInputChannelDriver(slot, n))
				.ToArray();
			PriroraAssert.Assert(tempResult.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(
				PriroraAssert.ForAll(tempResult, t => t != null),
				"One or more result entries are null.");

			return tempResult;
		}

		/// <summary>
		///     Gets the 'Name' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'Label' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'InputGain' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		internal GainDeviceParameter InputGainParameter
		{
			get
			{
				var p = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.InputGain);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'InputTrim' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		private CompensatedGainDeviceParameter InputTrimParameter
		{
			get
			{
				var p = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.InputTrim);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'LockModeSwitch' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		private SwitchDeviceParameter LockModeSwitchParameter
		{
			get
			{
				var p = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.LockModeSwitch);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'LineGain' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		internal GainDeviceParameter LineGainParameter
		{
			get
			{
				var p = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineGain);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'LineTrim' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		private CompensatedGainDeviceParameter LineTrimParameter
		{
			get
			{
				var p = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.LineTrim);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'MicModeAutoAction' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public ResetGainCompensationDeviceParameter MicModeAutoActionParameter
		{
			get
			{
				// The auto action returned depends on the current mic mode: microphone mode gives
				// the mic action and any other mode gives the line action. Because the value is
				// read on every get, a caller holding an earlier result may have the action for
				// the previous mode.
				var p = (AnalogueInputMode) GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.MicMode)
					.Value == AnalogueInputMode.Microphone
					? GetDeviceParameter<ResetGainCompensationDeviceParameter>(
						AnalogueInputParameterId.MicModeAutoAction)
					: GetDeviceParameter<ResetGainCompensationDeviceParameter>(
						AnalogueInputParameterId.LineModeAutoAction);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		public override SeverityTraceSource Trace => traceSource;

		public override DomainId? OwnershipDomainId => DomainId.InputChannelsStatus;

		IOwnershipContext IOwnable.OwnershipContext => localOwnershipEnforcer.OwnershipContext;

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Managed members are released only on an explicit dispose; the finally block
				// makes sure the base class is disposed even if one of these calls throws.
				if (disposing)
				{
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
