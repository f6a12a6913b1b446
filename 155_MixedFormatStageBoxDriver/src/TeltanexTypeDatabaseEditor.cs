/*
 * Builds digital output channels in pairs and exposes their name, label and number.
 * NavigateFunctionAndExtractControl iterates pair numbers from 1 to half the count. PairFactory
 * creates one output RensaviaAudioChannelDomainsProvider per pair, and ChannelFactory derives a
 * per-channel domains provider from it for each entry of RensaviaAudioHelpers.NumbersInPair. Each
 * channel caches a mono channel number taken from its IO index and its first component index.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class TeltanexTypeDatabaseEditor : AudioOutputChannel<DigitalOutputParameterId>
    {
        private readonly ushort channelNumber;
        private TeltanexTypeDatabaseEditor(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Runs after the base constructor has filled NetIO and NetComponents, and First throws
            // if there are no components. Number returns this cached value instead of the base
            // value.
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");
        public static TeltanexTypeDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog)
        {
            PairFactory factory = new PairFactory();
            factory.slot = outputID;
            PriroraAssert.Assert(factory.slot != null, "slot != null");
            // A count of 16 gives pairs 1 to 8. An odd count such as 5 loses its remainder and
            // gives pairs 1 and 2, so the length assertion expects an even count and two channels
            // per pair.
            var channels = Enumerable.Range(1, firstLog / 2).SelectMany(factory.Create).ToArray();
            PriroraAssert.Assert(channels.Length == firstLog);
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, c => c != null));
            return channels;
        }
        public override ushort Number
        {
            get { return this.channelNumber; }
        }
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
        private sealed class PairFactory
        {
            public Slot slot;
            internal IEnumerable<TeltanexTypeDatabaseEditor> Create(int pairNumber)
            {
                ChannelFactory factory = new ChannelFactory();
                // One provider per pair, shared by every channel made from it. Pair numbers here
                // start at 1, so the uint cast keeps the value.
                factory.domainsProvider = new RensaviaAudioChannelDomainsProvider(this.slot, (uint)pairNumber, IoStyle.Output, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(factory.Create);
            }
        }
        private sealed class ChannelFactory
        {
            public RensaviaAudioChannelDomainsProvider domainsProvider;
            internal TeltanexTypeDatabaseEditor Create(ushort numberInPair)
            {
                return new TeltanexTypeDatabaseEditor(this.domainsProvider.GetDomainsProvider(numberInPair));
            }
        }
    }
}
