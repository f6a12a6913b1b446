/*
 * Builds the digital output channels of an SB_16_12 slot as AudioOutputChannel objects, in the
 * same way as the input driver but without ownership support. Create walks a range of channel
 * pairs and makes one RensaviaAudioChannelDomainsProvider per pair with IoStyle.OUTPUT. It then
 * constructs one driver for each channel the pair yields. The constructor sets the channel's mono
 * number from its network IO index and its first component's index. Taking and applying snapshots
 * are passed on to the TempestDante snapshotting helpers, keyed by DigitalOutputParameterId.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private EnumeratedParametersCollection<DigitalOutputParameterId> snapshotParameters;
        private readonly ushort number;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        /// <summary>
        /// Private, so only Create builds instances; NetIO and NetComponents are read after the
        /// base constructor has run, and First() throws if no component is present.
        /// </summary>
        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }

        /// <summary>
        /// A single trace source shared by all output channel drivers and exposed through Trace.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");
        /// <summary>
        /// For firstPair 0 and count 16 the range covers pairs 0 through 7, and the assertion that
        /// follows requires those eight pairs to produce sixteen channels in total.
        /// </summary>
        public static DigitalOutputChannelDriver[] Create(Slot slot, ushort firstPair, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var returnValue = Enumerable.Range(firstPair, count / 2)
            .SelectMany(pair =>
            {
                // Each channel of a pair is built from its own domains provider, obtained from
                // this shared pair provider.
                var pairDomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.OUTPUT, 1);
                return RensaviaAudioHelpers.NumbersInPair.Select(channel => new DigitalOutputChannelDriver(pairDomainsProvider.GetDomainsProvider(channel)));
            }).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }
        protected override string ParameterNamePrefix => "SB_16_12.DigitalOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return this.parametersBuilder; }

        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters => this.snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<DigitalOutputParameterId>(this);
        }
        /// <summary>
        /// Returns the helper's bool unchanged to the caller.
        /// </summary>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<DigitalOutputParameterId>(this, snapshot);
        }

        /// <summary>
        /// Fixed when the channel is built and never changed afterwards.
        /// </summary>
        public override ushort Number { get { return this.number; } }
        public override StringDeviceParameter NameParameter => this.nameParameter;

        public override StringDeviceParameter LabelParameter => this.labelParameter;

        public override SeverityTraceSource Trace => trace;
    }
}
