/*
 * Builds digital input channels in pairs and exposes their name, label, number and ownership.
 * NavigateFunctionAndExtractControl walks pair numbers, and PairFactory makes one
 * RensaviaAudioChannelDomainsProvider per pair. ChannelFactory asks that provider for a
 * per-channel domains provider for each entry of RensaviaAudioHelpers.NumbersInPair and passes it
 * to the private constructor. Each channel computes and caches its mono channel number, builds a
 * local ownership enforcer and refreshes its name, and ownership is claimed in the ChannelNames
 * domain.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class MethodScopeDatabaseEditor : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        private readonly ushort channelNumber;
        private MethodScopeDatabaseEditor(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The base constructor has already set NetIO and NetComponents, and First throws if
            // NetComponents is empty. The number comes from the IO index and the first component
            // index, and Number returns it in place of the base value.
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }
        public static MethodScopeDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog)
        {
            PairFactory factory = new PairFactory();
            factory.slot = outputID;
            PriroraAssert.Assert(factory.slot != null);
            // Integer division means 8 gives pairs 1 to 4, but 7 also gives only pairs 1 to 3. The
            // length assertion below therefore holds only for an even count with two channels
            // yielded per pair. ToArray forces the lazy per-pair sequences.
            var channels = Enumerable.Range(1, firstLog / 2).SelectMany(factory.Create).ToArray();
            PriroraAssert.Assert(channels.Length == firstLog, "result.Length == channelCount");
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
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.ChannelNames; }
        }
        private sealed class PairFactory
        {
            public Slot slot;
            internal IEnumerable<MethodScopeDatabaseEditor> Create(int pairNumber)
            {
                ChannelFactory factory = new ChannelFactory();
                factory.domainsProvider = new RensaviaAudioChannelDomainsProvider(this.slot, (uint)pairNumber, IoStyle.Input, 1u);
                // Lazy: this pair's shared domains provider is queried only when SelectMany and
                // ToArray enumerate the result.
                return RensaviaAudioHelpers.NumbersInPair.Select(factory.Create);
            }
        }
        private sealed class ChannelFactory
        {
            public RensaviaAudioChannelDomainsProvider domainsProvider;
            internal MethodScopeDatabaseEditor Create(ushort numberInPair)
            {
                return new MethodScopeDatabaseEditor(this.domainsProvider.GetDomainsProvider(numberInPair));
            }
        }
    }
}
