/*
 * Creates digital output channels pair by pair, with one driver per entry of
 * RensaviaAudioHelpers.NumbersInPair. All drivers in a pair share one per-pair domains provider.
 * Each driver derives its mono channel number from its net IO and first net component, and reports
 * it through Number. There is no naming or ownership handling.
 */
using System;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver 
{
	internal sealed class DigitalOutputChannelDriver : AudioChannel<DigitalOutputParameterId>
	{
		private readonly ushort monoChannelNumber;
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");
		public static DigitalOutputChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count)
		{
			// Integer division means an odd count drops its last channel. Count 7 builds pairs 1
			// to 3 only.
			return Enumerable.Range(1, (int)(count / 2)).SelectMany(delegate(int pair)
			{
				RensaviaAudioChannelDomainsProvider pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.Output, 1u);
				return RensaviaAudioHelpers.NumbersInPair.Select((ushort numberInPair) => new DigitalOutputChannelDriver(pairProvider.GetDomainsProvider((int)numberInPair), importer.ParameterRangeBuilder));
			}).ToArray<DigitalOutputChannelDriver>();
		}
		private DigitalOutputChannelDriver(IProvidesChannelDomains domains, ParameterRangeBuilder parameterRangeBuilder) : base(domains, parameterRangeBuilder)
		{
			// Computed once from the first net component; a driver whose domains expose no
			// component would make First throw here.
			this.monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(base.NetIO, base.NetComponents.First<PRIRORA.SolraLor.Domains.Component>());
		}
		/// <summary>
		/// Reports the derived mono number in place of the base channel number.
		/// </summary>
		public override ushort Number
		{
			get
			{
				return this.monoChannelNumber;
			}
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return DigitalOutputChannelDriver.ChannelTrace;
			}
		}
	}
}
