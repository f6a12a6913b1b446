/*
 * Drives one analogue input channel with a mic gain, pad and input mode, built on
 * AudioInputChannel with ownership, snapshot and overload-flag members. The static CreateChannels
 * factory is the only way to make channels, one per consecutive index in a slot. Gain range set-up
 * is passed on to a gain adjustment handler, and snapshot calls through the non-generic interface
 * go to the class's own TakeSnapshot and ApplySnapshot. Disposal releases a held subscription and
 * then the ownership enforcer before the base channel.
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
using GainDeviceParameter = PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter;
using SwitchDeviceParameter = PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputWithMicChannelDriver
        : AudioInputChannel
        , ITransmittedChannel
        , IOwnable
        , ISnapshottable<AnalogueInputWithMicParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;

        /// <summary>
        /// Static, so all channels of this class share one trace source, exposed through Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");
        private AnalogueInputModeDeviceParameter inputMode;
        private SignalOverloadFlagDeviceParameter overloadFlag;
        private LatchingFlagDeviceParameter overloadLatchFlag;
        private GainAdjustmentHandler gainAdjustmentHandler;
        private IDisposable subscription;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputWithMicParameterId> snapshotParameters;

        EnumeratedParametersCollection<AnalogueInputWithMicParameterId> ISnapshottable<AnalogueInputWithMicParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// Produces count drivers on one slot, indexed firstIndex, firstIndex + 1 and so on. A
        /// count of 3 from index 1 gives channels 1, 2 and 3, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueInputWithMicChannelDriver[] CreateChannels(Slot slot, ushort count, ushort firstIndex = 1)
        {
            return Enumerable.Range(firstIndex, count).Select(index => new AnalogueInputWithMicChannelDriver(slot, index)).ToArray();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithMic.";

        /// <summary>
        /// Only CreateChannels can call this. The domains builder is told the channel is an input.
        /// </summary>
        private AnalogueInputWithMicChannelDriver(Slot slot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Input)) { }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersBuilder;
        }

        /// <summary>
        /// Because this is an explicit interface implementation, this.TakeSnapshot() cannot bind
        /// back to it and reaches a member visible on the class type.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        public override StringDeviceParameter NameParameter { get; }
        public override StringDeviceParameter LabelParameter { get; }

        internal GainDeviceParameter MicGainParameter { get; private set; }

        /// <summary>
        /// Private, unlike MicGainParameter, so only this class can read or replace the pad
        /// parameter.
        /// </summary>
        private SwitchDeviceParameter PadParameter { get; set; }

        /// <summary>
        /// Gives the gain adjustment handler rangeParameter as its second argument and null as its
        /// first.
        /// </summary>
        public void ConfigureGainRangeModifiers(IntDeviceParameter rangeParameter)
        {
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, rangeParameter);
        }

        /// <summary>
        /// Allocates a new array per read, holding the overload flag and then the latching flag.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters => new BoolDeviceParameter<bool>[] { overloadFlag, overloadLatchFlag };

        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.INTERNAL;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The subscription is released before the enforcer. If its Dispose throws, the
                    // enforcer's Dispose is skipped, but the finally block still runs
                    // base.Dispose.
                    subscription.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
