/*
 * Builds and names the digital input audio channels of a slot and enforces local ownership in the
 * audio-routing domain. CreateChannels makes one domains provider per numbered pair and one driver
 * for each number in the pair. Each driver works out its channel number, builds an ownership
 * enforcer and then writes its Name parameter. Assigning a browsing channel later regenerates that
 * name.
 */
using System;
using System.Linq;
using System.Globalization;
using PRIRORA.Severity;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;

using PRIRORA.WelveZo.Ownership;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using NetTypes = PRIRORA.NetworkTypes;

namespace SB_32_24.Driver
{
	internal sealed class DigitalInputChannelDriver : AudioChannel<PRIRORA.SB_32_24.DigitalInputParameterId>, ITransmittedChannel, IOwnable
	{
		#region Construction

		private DigitalInputChannelDriver(IProvidesChannelDomains units, ParameterRangeBuilder parameterRangeBuilder)
			: base(units, parameterRangeBuilder)
		{
			// The channel number comes from the network IO and its first network component. It
			// must be set before RefreshName, because the fallback name is built from Number.
			this._channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
			_ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
			RefreshName();
		}

		#endregion

		private readonly static SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

		private readonly LocalOwnershipEnforcer<DigitalInputParameterId> _ownershipEnforcer;

		IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer.OwnershipContext; } }

		#region Static Methods

		public static DigitalInputChannelDriver[] CreateChannels(ResourceImporter resourceImporter, PRIRORA.SolraLor.Domains.Slot slot, ushort channelCount)
		{
            // Pairs run from 1 to channelCount / 2 with integer division. A count of 8 gives pairs
            // 1 to 4, and 9 also gives 4, so the last channel is dropped. A count of 0 or 1 gives
            // an empty array.
            return Enumerable.Range(1, channelCount / 2).SelectMany(pairNumber =>
                {
                    var pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, NetTypes.RoutingAssignerArgs.IoStyle.Mono128V20, 1);
                    return RensaviaAudioHelpers.NumbersInPair.Select(numberInPair => new DigitalInputChannelDriver(pairProvider.GetDomainsProvider(numberInPair), resourceImporter.ParameterRangeBuilder));
                }).ToArray();
		}

        private SolteRen.Browsing.Channel _browsingChannel;
		/// <summary>
		/// The setter calls RefreshName again so the Name parameter follows the newly assigned
		/// browsing channel.
		/// </summary>
		SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel { get { return _browsingChannel; } set { _browsingChannel = value; RefreshName(); } }

		#endregion

		#region Properties

		public override ushort Number { get { return _channelNumber; } }

		#endregion

		private readonly ushort _channelNumber;

		#region DeviceParameters

		private StringDeviceParameter NameParameter { get { return GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name); } }

		#endregion

		#region Naming
		public void RefreshName() { var nameParameter = NameParameter; if (nameParameter != null) nameParameter.ProcessNativeValue(GenerateName()); }
        /// <summary>
        /// Uses the name generated from the browsing channel when one exists. Otherwise it uses the
        /// channel number in invariant culture, for example "5".
        /// </summary>
        private string GenerateName() { return (DanteDeviceIO.GenerateNameFromChannel(this._browsingChannel) ?? Number.ToString(CultureInfo.InvariantCulture)); }

		#endregion

		public override SeverityTraceSource Trace { get { return TraceSource; } }

		public sealed override DomainId? OwnershipDomainId { get { return DomainId.AudioRouting; } }
    }
}
