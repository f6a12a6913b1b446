/*
 * Drives analogue input channels with a microphone head amp, one driver per channel number in a
 * slot. The constructor wires three helpers over the channel's parameters. A GainAdjustmentHandler
 * shapes the MicHeadAmpGain range and takes the FrontPanelGainControlOn switch as a channel-level
 * modifier. A MicModeAutoReadOnlyHandler is attached to the channel. A local ownership enforcer is
 * also built. InputName follows the assigned browsing channel as on the other inputs. Dispose
 * detaches the mic-mode handler and then the enforcer, before the base channel is disposed.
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
	internal sealed class AnalogueInputWithMicChannelDriver : AudioChannel<AnalogueInputWithMicParameterId>, ITransmittedChannel, IOwnable
	{
		private readonly GainAdjustmentHandler micGainAdjustmentHandler;
		private readonly IDisposable micModeAutoReadOnlyHandler;
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");
		private Channel browsingChannel;
		private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;
		/// <summary>
		/// Numbers run from firstNumber for count channels, so firstNumber 5 and count 3 give
		/// channels 5, 6 and 7.
		/// </summary>
		public static AnalogueInputWithMicChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count, ushort firstNumber = (ushort)1)
		{
			// The whole importer is passed because the constructor needs both its range builder
			// and its thread context provider.
			return Enumerable.Range(firstNumber, count).Select((int number) => new AnalogueInputWithMicChannelDriver(slot, number, importer)).ToArray<AnalogueInputWithMicChannelDriver>();
		}
		private AnalogueInputWithMicChannelDriver(Slot slot, int number, ResourceImporter importer) : base(new AudioChannelDomainsBuilder(slot, number, (ushort)1, IoStyle.Input), importer.ParameterRangeBuilder)
		{
			// Unlike the line-gain driver, this handler gets the importer's ThreadContextProvider.
			this.micGainAdjustmentHandler = new GainAdjustmentHandler(this.MicHeadAmpGainParameter, new Action<DecibelRange, bool, float>(MicGain.ConfigureMicGainRange), importer.ThreadContextProvider);
			// The front-panel switch is registered with the value -30 and a null third argument.
			// The handler, not this class, decides how the switch affects the range.
			this.micGainAdjustmentHandler.ConfigureChannelGainRangeModifiers(this.FrontPanelGainControlOnParameter, -30f, null);
			// Held only as IDisposable so that Dispose can detach it from this channel.
			this.micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);
			this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer<AnalogueInputWithMicParameterId>();
			// The name is written after all helpers are in place.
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
				return base.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.InputName);
			}
		}
		internal GainDeviceParameter MicHeadAmpGainParameter
		{
			get
			{
				return base.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.MicHeadAmpGain);
			}
		}
		private SwitchDeviceParameter FrontPanelGainControlOnParameter
		{
			get
			{
				return base.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.FrontPanelGainControlOn);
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
			if (text == null)
			{
				// The fallback name is the channel number in invariant culture.
				text = this.Number.ToString(CultureInfo.InvariantCulture);
			}
			return text;
		}
		/// <summary>
		/// Hands the device-wide gain offset to the mic gain handler, with null as the first
		/// modifier argument.
		/// </summary>
		public void ConfigureDeviceGainRangeModifiers(IntDeviceParameter gainOffset)
		{
			this.micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainOffset);
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return AnalogueInputWithMicChannelDriver.ChannelTrace;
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
				if (disposing)
				{
					// The mic-mode handler is released before the enforcer. The finally block runs
					// the base disposal whatever these calls do.
					this.micModeAutoReadOnlyHandler.Dispose();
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
