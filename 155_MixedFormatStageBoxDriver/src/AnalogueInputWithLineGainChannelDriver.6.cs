/*
 * Drives analogue input channels that carry a line input level, one driver per channel number in a
 * slot. Naming works as on the plain analogue inputs: an initial InputName at construction, then a
 * rewrite on each BrowsingChannel assignment. A GainAdjustmentHandler built over the
 * LineInputLevel parameter shapes that parameter's gain range. The owner can later hand it a
 * device-level gain offset through ConfigureDeviceGainRangeModifiers. Dispose releases the
 * ownership enforcer before the base channel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using SolteRen.Browsing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver 
{
	internal sealed class AnalogueInputWithLineGainChannelDriver : AudioChannel<AnalogueInputWithLineGainParameterId>, ITransmittedChannel, IOwnable
	{
		private readonly GainAdjustmentHandler lineGainAdjustmentHandler;
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");
		private Channel browsingChannel;
		private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;
		/// <summary>
		/// Numbers run from firstNumber for count channels; for example, firstNumber 1 and count 4
		/// give channels 1 to 4.
		/// </summary>
		public static AnalogueInputWithLineGainChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count, ushort firstNumber = (ushort)1)
		{
			return Enumerable.Range(firstNumber, count).Select((int number) => new AnalogueInputWithLineGainChannelDriver(slot, number, importer.ParameterRangeBuilder)).ToArray<AnalogueInputWithLineGainChannelDriver>();
		}
		private AnalogueInputWithLineGainChannelDriver(Slot slot, int number, ParameterRangeBuilder parameterRangeBuilder) : base(new AudioChannelDomainsBuilder(slot, number, (ushort)1, IoStyle.Input), parameterRangeBuilder)
		{
			// This runs after the base constructor, so the LineInputLevel lookup sees the
			// channel's parameters. LineGain.ConfigureLineGainRange is the range callback, and no
			// thread context provider is passed.
			this.lineGainAdjustmentHandler = new GainAdjustmentHandler(this.LineInputLevelParameter, new Action<DecibelRange, bool, float>(LineGain.ConfigureLineGainRange), null);
			this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId>();
			// The name is written last, after the gain handler and enforcer exist.
			this.RefreshName();
		}

		Channel ITransmittedChannel.BrowsingChannel
		{
			get
			{
				return this.browsingChannel;
			}
			set
			{
				this.browsingChannel = value;
				// Each new browsing channel immediately rewrites the InputName parameter.
				this.RefreshName();
			}
		}
		IOwnershipContext IOwnable.OwnershipContext
		{
			get
			{
				return this.ownershipEnforcer.OwnershipContext;
			}
		}
		private StringDeviceParameter InputNameParameter
		{
			get
			{
				return base.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.InputName);
			}
		}
		internal GainDeviceParameter LineInputLevelParameter
		{
			get
			{
				return base.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineInputLevel);
			}
		}
		public void RefreshName()
		{
			StringDeviceParameter @string = this.InputNameParameter;
			if (@string != null)
			{
				@string.ProcessNativeValue(this.GenerateName());
			}
		}
		private string GenerateName()
		{
			string text = DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel);
			// When no name can be derived from the browsing channel, the name falls back to the
			// channel number in invariant culture.
			if (text == null)
			{
				text = this.Number.ToString(CultureInfo.InvariantCulture);
			}
			return text;
		}
		/// <summary>
		/// Forwards the device-wide gain offset parameter to the line gain handler, passing null as
		/// the first modifier argument.
		/// </summary>
		public void ConfigureDeviceGainRangeModifiers(IntDeviceParameter gainOffset)
		{
			this.lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffset);
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return AnalogueInputWithLineGainChannelDriver.ChannelTrace;
			}
		}
		public override DomainId? OwnershipDomainId
		{
			get
			{
				return new DomainId?((DomainId)1);
			}
		}
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only the enforcer is released here; the finally block still runs the base
				// disposal if that throws.
				if (disposing)
				{
					this.ownershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
