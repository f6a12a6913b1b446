/*
 * Builds read-direction audio input channels for a slot, with snapshot and ownership support.
 * OpenQueueAndFindStore takes a starting pair number and a channel count. It creates one
 * RensaviaAudioChannelDomainsProvider per pair and one channel per number in
 * RensaviaAudioHelpers.NumbersInPair. Each channel caches its mono number in the constructor and
 * reports Domain3 as its ownership domain. Snapshot work is handed to the generic helpers over
 * _parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Digital RENSAVIA input channel. It is built only through OpenQueueAndFindStore, one instance for
    /// each mono half of a pair.
    /// </summary>
    sealed class OptionsLoaderActivityQueue : AudioInputChannel, ITransmittedChannel, ISnapshottable<DigitalInputParameterId>, IOwnable
    {
        private IBuildsRenraTroDeviceParameters _parentBuilder;
        private LocalOwnershipEnforcer _ownershipEnforcer;
        private EnumeratedParametersCollection<DigitalInputParameterId> _parameters;
        private readonly ushort _count;
        private StringDeviceParameter _defaultName;
        private StringDeviceParameter _name;

        private OptionsLoaderActivityQueue(IProvidesChannelDomains builder)
            : base(builder)
        {
            // This reads NetIO and NetComponents once the base constructor has run. First throws
            // if NetComponents is empty.
            _count = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _severityTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");
        /// <summary>
        /// Like the GPIO output, this getter checks the enforcer for null.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer == null ? null : _ownershipEnforcer.OwnershipContext; } }
        public static OptionsLoaderActivityQueue[] OpenQueueAndFindStore(Slot slot, UInt16 count, UInt16 inputChannels)
        {
            PriroraAssert.Assert(slot != null);
            // Enumerable.Range takes a start and a count. With count 1 and 16 channels the pairs
            // run 1 to 8, and with count 3 they run 3 to 10. So count sets the first pair number,
            // not how many pairs there are.
            var result = Enumerable.Range(count, inputChannels / 2).SelectMany(pair =>
            {
                var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.Read, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new OptionsLoaderActivityQueue(provider.GetDomainsProvider(number)));
            }).ToArray();
            // Halving truncates, so an inputChannels of 5 gives 2 pairs and this length check
            // cannot hold for it.
            PriroraAssert.Assert(result.Length == inputChannels, "result.Length == channelCount");
            return result;
        }
        protected override String ParameterNamePrefix { get { return "MixedFormatStageBox.DigitalInput."; } }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return _parentBuilder; }
        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters { get { return _parameters; } }
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot<DigitalInputParameterId>(); }
        Boolean ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }
        /// <summary>
        /// Returns the value cached at construction instead of recomputing it from NetIO.
        /// </summary>
        public override UInt16 Number { get { return _count; } }
        public override StringDeviceParameter DefaultNameParameter { get { return _defaultName; } }
        public override StringDeviceParameter NameParameter { get { return _name; } }
        public override SeverityTraceSource Trace { get { return _severityTraceSource; } }
        /// <summary>
        /// Input channels report Domain3, while the owned GPIO output reports Domain2.
        /// </summary>
        public override DomainId? OwnershipDomainId { get { return DomainId.Domain3; } }
    }
}
