/*
 * Builds a slot's digital output channel drivers pair by pair, sharing one domains provider across
 * each pair and giving each position in the pair its own driver; each driver's channel number is
 * fixed once at construction.
 */
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioChannel<DigitalOutputParameterId>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// The body runs after the base constructor, so NetIO and NetComponents are read from the
        /// base; First throws if NetComponents is empty.
        /// </summary>
        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder rangeBuilder) : base(domainsProvider, rangeBuilder) { Number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First()); }

        /// <summary>
        /// Channel count is halved to get the pair count, numbered from 1: 8 channels give pairs 1
        /// to 4, while 7 channels give only 3 pairs.
        /// </summary>
        public static DigitalOutputChannelDriver[] Create(ResourceImporter resourceImporter, Slot slot, ushort channelCount) =>
            Enumerable.Range(1, channelCount >> 1).SelectMany(pairNumber =>
            {
                var pairDomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, RoutingAssignerArgs.IoStyle.Output, 1);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalOutputChannelDriver(pairDomainsProvider.GetDomainsProvider(number), resourceImporter.ParameterRangeBuilder));
            }).ToArray();

        public override ushort Number { get; }

        public override SeverityTraceSource Trace { get { return trace; } }
    }
}
