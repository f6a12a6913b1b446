/*
 * Drives digital input channels, which are built pair by pair. For each pair, a per-pair domains
 * provider is created, and one driver is made per entry of RensaviaAudioHelpers.NumbersInPair.
 * Each driver works out its own mono channel number from its net IO and first net component, and
 * Number reports that value. The constructor then builds a local ownership enforcer and writes an
 * initial InputName. Later BrowsingChannel assignments rewrite the name. The ownership domain id
 * is a fixed value that no subclass can change.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using SolteRen.Browsing;
using System.Globalization;

namespace PRIRORA.MixedFormatStageBox.Driver 
{
	internal sealed class DigitalInputChannelDriver : AudioChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
	{
		/// <summary>
		/// Set once in the constructor; Number returns this instead of the base number.
		/// </summary>
		private readonly ushort monoChannelNumber;
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");
		private Channel browsingChannel;
		private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
		public static DigitalInputChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count)
		{
			// Integer division makes an odd count drop its last channel. Count 5 gives pairs 1 and
			// 2 only.
			return Enumerable.Range(1, (int)(count / 2)).SelectMany(delegate(int pair)
			{
				// One provider is shared by both members of a pair, and each driver takes its
				// domains through GetDomainsProvider with its position in the pair.
				RensaviaAudioChannelDomainsProvider pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.Input, 1u);
				return RensaviaAudioHelpers.NumbersInPair.Select((ushort numberInPair) => new DigitalInputChannelDriver(pairProvider.GetDomainsProvider((int)numberInPair), importer.ParameterRangeBuilder));
			}).ToArray<DigitalInputChannelDriver>();
		}
		private DigitalInputChannelDriver(IProvidesChannelDomains domains, ParameterRangeBuilder parameterRangeBuilder) : base(domains, parameterRangeBuilder)
		{
			// Must be set before RefreshName below, because the fallback name reads Number, which
			// returns this field.
			this.monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(base.NetIO, base.NetComponents.First<Component>());
			this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer<DigitalInputParameterId>();
			this.RefreshName();
		}
		IOwnershipContext IOwnable.OwnershipContext
		{
			get
			{
				return this.ownershipEnforcer.OwnershipContext;
			}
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
		public override ushort Number
		{
			get
			{
				return this.monoChannelNumber;
			}
		}
		private StringDeviceParameter InputNameParameter
		{
			get
			{
				return base.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.InputName);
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
				// Uses the mono channel number, not the pair number, in invariant culture.
				text = this.Number.ToString(CultureInfo.InvariantCulture);
			}
			return text;
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return DigitalInputChannelDriver.ChannelTrace;
			}
		}
		/// <summary>
		/// Sealed, so every digital input reports this same fixed domain id.
		/// </summary>
		public sealed override DomainId? OwnershipDomainId
		{
			get
			{
				return new DomainId?((DomainId)3);
			}
		}
	}
}
