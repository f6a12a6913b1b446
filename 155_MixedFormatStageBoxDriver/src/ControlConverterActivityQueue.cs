/*
 * Creates write-direction audio output channels for a slot, working pair by pair.
 * OpenQueueAndFindStore walks pair numbers from 1 to half the requested count and makes one
 * RensaviaAudioChannelDomainsProvider per pair. It builds one channel for each number in
 * RensaviaAudioHelpers.NumbersInPair from that provider. Each channel works out its mono number
 * once in the constructor, and Number returns that cached value. Taking and applying snapshots is
 * handed to the generic TakeSnapshot and ApplySnapshot helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Ownership;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Digital RENSAVIA output channel with snapshot support but no ownership.
    /// </summary>
    sealed class ControlConverterActivityQueue : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>
    {
        private IBuildsRenraTroDeviceParameters _parentBuilder;
        private EnumeratedParametersCollection<DigitalOutputParameterId> _parameters;
        private readonly ushort _count;
        private StringDeviceParameter _defaultName;
        private StringDeviceParameter _name;

        /// <summary>
        /// The constructor is private, so channels come only from OpenQueueAndFindStore, which
        /// hands each one the domains provider for its number.
        /// </summary>
        private ControlConverterActivityQueue(IProvidesChannelDomains builder)
            : base(builder)
        {
            // This reads NetIO and NetComponents after the base constructor has run on the
            // builder. First throws if NetComponents is empty.
            _count = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _severityTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        public static ControlConverterActivityQueue[] OpenQueueAndFindStore(Slot slot, UInt16 audioChannels)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // The division truncates, so an audioChannels of 7 gives pairs 1 to 3, and the length
            // assert below cannot pass for it.
            var result = Enumerable.Range(1, audioChannels / 2).SelectMany(pair =>
            {
                var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.Write, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new ControlConverterActivityQueue(provider.GetDomainsProvider(number)));
            }).ToArray();

            // ToArray above forces every channel to be created before these checks on count and
            // nulls run.
            PriroraAssert.Assert(result.Length == audioChannels);
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null));
            return result;
        }
        protected override String ParameterNamePrefix { get { return "MixedFormatStageBox.DigitalOutput."; } }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return _parentBuilder; }
        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters { get { return _parameters; } }
        /// <summary>
        /// Explicit interface implementations keep the snapshot members off the class's own
        /// surface, so callers must reach them through ISnapshottable.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot<DigitalOutputParameterId>(); }
        Boolean ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }
        public override UInt16 Number { get { return _count; } }
        public override StringDeviceParameter DefaultNameParameter { get { return _defaultName; } }
        public override StringDeviceParameter NameParameter { get { return _name; } }
        public override SeverityTraceSource Trace { get { return _severityTraceSource; } }
    }
}
