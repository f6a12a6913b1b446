/*
 * Drives one analogue input channel of a stage-box slot on top of AudioInputChannel, adding
 * ownership, snapshot and overload-flag members. Instances come only from the static
 * CreateChannels factory, which builds one driver per consecutive index in a slot. Snapshot calls
 * through the non-generic interface go to the class's own TakeSnapshot and ApplySnapshot.
 * Ownership queries go to a local ownership enforcer, and disposal releases that enforcer before
 * the base channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputChannelDriver
        : AudioInputChannel
        , ITransmittedChannel
        , IOwnable
        , ISnapshottable<AnalogueInputParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;

        /// <summary>
        /// Static, so every instance of this class writes to the same trace source, which Trace
        /// returns.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");
        private SignalOverloadFlagDeviceParameter overloadFlag;
        private LatchingFlagDeviceParameter overloadLatchFlag;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;

        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// Builds count channels on one slot with consecutive indices from firstIndex: firstIndex 1
        /// and count 4 give channels 1 to 4, and count 0 gives an empty array. Both arguments are
        /// ushort, so Range never sees a negative count.
        /// </summary>
        public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort count, ushort firstIndex = 1)
        {
            return Enumerable.Range(firstIndex, count).Select(index => new AnalogueInputChannelDriver(slot, index)).ToArray();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInput.";

        /// <summary>
        /// Private, so CreateChannels is the only way to make a channel.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Input)) { }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersBuilder;
        }

        /// <summary>
        /// An explicit implementation is reachable only through the interface, so
        /// this.TakeSnapshot() binds to a member visible on the class type rather than calling
        /// itself again.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        public override StringDeviceParameter NameParameter { get; }
        public override StringDeviceParameter LabelParameter { get; }

        /// <summary>
        /// Builds a new two-element array on every read, with the plain flag first and the latching
        /// flag second.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters => new BoolDeviceParameter<bool>[] { overloadFlag, overloadLatchFlag };

        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.INTERNAL;

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if disposing the enforcer throws.
            try
            {
                if (disposing) { ownershipEnforcer.Dispose(); }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
