/*
 * Drives one analogue input channel that has a line gain control, built on AudioInputChannel with
 * ownership, snapshot and overload-flag members. Channels are made only by the static
 * CreateChannels factory, one per consecutive index in a slot. Gain range set-up is passed on to a
 * gain adjustment handler, and snapshot calls through the non-generic interface go to the class's
 * own TakeSnapshot and ApplySnapshot. Ownership queries and disposal both go through a local
 * ownership enforcer, which is released before the base channel.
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
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using GainAdjustmentHandler = PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler;
using IBuildsRenraTroDeviceParameters = PRIRORA.TempestDante.IODevice.Construction.IBuildsRenraTroDeviceParameters;
using AudioChannelDomainsBuilder = PRIRORA.TempestDante.IODevice.Construction.AudioChannelDomainsBuilder;
using SignalOverloadFlagDeviceParameter = PRIRORA.TempestDante.IODevice.Control.SignalOverloadFlagDeviceParameter;
using LatchingFlagDeviceParameter = PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputWithLineGainChannelDriver
        : AudioInputChannel
        , ITransmittedChannel
        , IOwnable
        , ISnapshottable<AnalogueInputWithLineGainParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;

        /// <summary>
        /// Shared by all instances through the static field and returned by Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");
        private SignalOverloadFlagDeviceParameter overloadFlag;
        private LatchingFlagDeviceParameter overloadLatchFlag;
        private GainAdjustmentHandler gainAdjustmentHandler;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> snapshotParameters;

        EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> ISnapshottable<AnalogueInputWithLineGainParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// Enumerable.Range yields count indices starting at firstIndex. For example, firstIndex 5
        /// and count 2 give channels 5 and 6, all on the same slot. ToArray builds every channel at
        /// once.
        /// </summary>
        public static AnalogueInputWithLineGainChannelDriver[] CreateChannels(Slot slot, ushort count, ushort firstIndex = 1)
        {
            return Enumerable.Range(firstIndex, count).Select(index => new AnalogueInputWithLineGainChannelDriver(slot, index)).ToArray();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithLine.";

        /// <summary>
        /// Private constructor, so channels exist only through CreateChannels. The domains builder
        /// is marked as an input.
        /// </summary>
        private AnalogueInputWithLineGainChannelDriver(Slot slot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Input)) { }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersBuilder;
        }

        /// <summary>
        /// Explicit implementations cannot be called by name on the class, so this.TakeSnapshot()
        /// resolves to another member rather than back to this one.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        public override StringDeviceParameter NameParameter { get; }
        public override StringDeviceParameter LabelParameter { get; }

        internal GainDeviceParameter LineGainParameter { get; private set; }

        /// <summary>
        /// Hands rangeParameter to the gain adjustment handler as its second argument and null as
        /// its first, so only the range parameter is supplied.
        /// </summary>
        public void ConfigureGainRangeModifiers(IntDeviceParameter rangeParameter)
        {
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, rangeParameter);
        }

        /// <summary>
        /// A fresh array on each read: plain overload flag, then latching flag.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters => new BoolDeviceParameter<bool>[] { overloadFlag, overloadLatchFlag };

        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.INTERNAL;

        protected override void Dispose(bool disposing)
        {
            // base.Dispose sits in finally so it still runs if the enforcer's Dispose throws.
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
