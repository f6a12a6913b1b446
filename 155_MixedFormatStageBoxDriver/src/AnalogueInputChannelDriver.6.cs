/*
 * Drives analogue input channels of a slot, one driver per channel number, and keeps each
 * channel's InputName parameter in step with the browsing channel assigned through
 * ITransmittedChannel. CreateChannels builds the drivers. Each constructor sets up a local
 * ownership enforcer and writes an initial name. Each later BrowsingChannel assignment rewrites
 * that name. Dispose releases the enforcer before the base channel is disposed.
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
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver 
{
	internal sealed class AnalogueInputChannelDriver : AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
	{
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");
		private Channel browsingChannel;
		private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;
		/// <summary>
		/// Numbers run from firstNumber for count channels, so firstNumber 9 and count 8 give
		/// channels 9 to 16. A count of 0 gives an empty array.
		/// </summary>
		public static AnalogueInputChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count, ushort firstNumber = (ushort)1)
		{
			return Enumerable.Range(firstNumber, count).Select((int number) => new AnalogueInputChannelDriver(slot, number, importer.ParameterRangeBuilder)).ToArray<AnalogueInputChannelDriver>();
		}
		private AnalogueInputChannelDriver(Slot slot, int number, ParameterRangeBuilder parameterRangeBuilder) : base(new AudioChannelDomainsBuilder(slot, number, (ushort)1, IoStyle.Input), parameterRangeBuilder)
		{
			ownershipEnforcer = this.BuildLocalOwnershipEnforcer<AnalogueInputParameterId>();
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
				// Each assignment immediately pushes the name derived from the new channel into
				// the InputName parameter.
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
				return base.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.InputName);
			}
		}
		public void RefreshName()
		{
			StringDeviceParameter @string = this.InputNameParameter;
			// If no InputName parameter is returned, renaming is skipped and nothing is written.
			if (@string != null)
			{
				@string.ProcessNativeValue(this.GenerateName());
			}
		}
		private string GenerateName()
		{
			string text = DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel);
			// When no name can be derived from the browsing channel, the channel number is used
			// instead. It is formatted with the invariant culture, so channel 7 becomes "7"
			// whatever the locale.
			if (text == null)
			{
				text = this.Number.ToString(CultureInfo.InvariantCulture);
			}
			return text;
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return AnalogueInputChannelDriver.ChannelTrace;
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
			// The finally block makes the base disposal run even when disposing the enforcer
			// throws.
			try
			{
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
