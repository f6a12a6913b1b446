/*
 * Builds the digital output audio channels of a slot. CreateChannels makes one domains provider
 * per pair, numbered 1 to channelCount / 2 with the Mono128V6 IO style, and one driver for each
 * number in the pair.
 */
using System;
using System.Linq;
using PRIRORA.Severity;

using NetTypes = PRIRORA.NetworkTypes;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	internal sealed class DigitalOutputChannelDriver : AudioChannel<PRIRORA.SB_32_24.DigitalOutputParameterId>
	{
		#region Construction

		private DigitalOutputChannelDriver(IProvidesChannelDomains units, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder)
			: base(units, parameterRangeBuilder)
		{
			// Number is fixed at construction from the network IO and its first network component.
			// An empty component list would make First throw.
			this._channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
        }

		private readonly static SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

		#endregion

		#region Static Methods

		public static DigitalOutputChannelDriver[] CreateChannels(ResourceImporter resourceImporter, PRIRORA.SolraLor.Domains.Slot slot, ushort channelCount)
		{
            // Integer division means an odd channelCount leaves its last channel without a driver;
            // for example, 7 gives pairs 1 to 3.
            return Enumerable.Range(1, channelCount / 2).SelectMany(pairNumber =>
                {
                    var pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, NetTypes.RoutingAssignerArgs.IoStyle.Mono128V6, 1);
                    return RensaviaAudioHelpers.NumbersInPair.Select(numberInPair => new DigitalOutputChannelDriver(pairProvider.GetDomainsProvider(numberInPair), resourceImporter.ParameterRangeBuilder));
                }).ToArray();
		}
		#endregion

		#region Properties

		public override ushort Number{ get { return _channelNumber; } }

		#endregion

		private readonly ushort _channelNumber;

		public override SeverityTraceSource Trace { get { return TraceSource; } }
    }
}
