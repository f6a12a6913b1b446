using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SB_32_24;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	///     Represents an analogue input channel which has gain compensation applied to all its parameter values (as defined
	///     in version 1.0 of the rensavia-compensation defns). <b>
	///         Note: The driver does not apply the compensation. The Mixer application should use the
	///         scaled paramater values.
	///     </b>
	/// </summary>
	internal sealed class CompensatedInputChannelDriver :
		AudioInputChannel<CompensatedAnalogueInputParameterId>,
		ITransmittedChannel
	{
		private static readonly SeverityTraceSource
			traceSource = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

		private readonly GainAdjustmentHandler inputGainAdjustmentHandler;
		private readonly GainAdjustmentHandler lineGainAdjustmentHandler;
		private uint compensatedChannelsOffset;

		private CompensatedInputChannelDriver(Slot tx, int n)
			: base(new CompensatedAudioChannelDomainsBuilder(tx, n, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Multicast))
		{
			// Same handler setup as the plain analogue input, but here the trim parameters are
			// compensated values that the mixer scales itself.
			inputGainAdjustmentHandler =
				new GainAdjustmentHandler(
					new List<DecibelValueDeviceParameter> {InputGainParameter, InputTrimParameter},
					MicGain.ConfigureMicGainRange);

			// The lock mode switch lowers the mic gain range by -30 dB; the device-level modifier
			// comes later through ConfigureGainRange.
			inputGainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
				LockModeSwitchParameter, -30f, null
			);

			// This line handler gets no channel-level modifier, so only the device gain range
			// affects it.
			lineGainAdjustmentHandler =
				new GainAdjustmentHandler(
					new List<DecibelValueDeviceParameter> {LineGainParameter, LineTrimParameter},
					LineGain.ConfigureLineGainRange);
			RefreshName();
		}

		/// <summary>
		///     Build a set of <see cref="CompensatedInputChannelDriver" /> for a device.
		/// </summary>
		/// <param name="tx">Tx slot.</param>
		/// <param name="count">Number of channels to create.</param>
		public static CompensatedInputChannelDriver[] BuildChannelSet(Slot tx, ushort count)
		{
			var slot = tx;
			PriroraAssert.Assert(slot != null, "slot != null");
			// Channel numbers are 1-based; a count of 0 yields an empty array.
			var tempResult = Enumerable.Range(1, count)
				.Select(n => new CompensatedInputChannelDriver(slot, n))
				.ToArray();
			PriroraAssert.Assert(tempResult.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(
				PriroraAssert.ForAll(tempResult, t => t != null),
				"One or more result entries are null.");

			return tempResult;
		}

		/// <summary>
		///     Configures the range of all gain settings based on the supplied parameter.
		/// </summary>
		/// <param name="gainRangeParameter">
		///     <see cref="IntDeviceParameter" /> containing the current gain range settings for this driver.
		/// </param>
		public void ConfigureGainRange(IntDeviceParameter gainRangeParameter)
		{
			PriroraAssert.Assert(gainRangeParameter != null);
			inputGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
			lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
		}

		/// <summary>
		/// Defaults to 0 until it is set. It moves this channel's reported ConMon number past the
		/// block used by other channels, so it must be set before that number is read.
		/// </summary>
		public uint CompensatedChannelsOffset
		{
			get => compensatedChannelsOffset;
			set => compensatedChannelsOffset = value;
		}

		/// <inheritdoc />
		public override ushort RenraTroComponentsChannelNumber =>
			(ushort) (base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

		/// <summary>
		///     Gets the 'Name' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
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
				var p = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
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
				var p = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.InputGain);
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
				var p = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId
					.CompInputTrim);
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
				var p = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId
					.LockModeSwitch);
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
				var p = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);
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
				var p = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.LineTrim);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		public override DomainId? OwnershipDomainId => DomainId.InputChannelsStatus;

		public override SeverityTraceSource Trace => traceSource;
	}
}
