/*
 * Represents analogue input channels with a mic gain parameter as audio input channels that can be
 * owned, transmitted and snapshotted. A static factory builds one channel per number in a range,
 * mapping a small closure's Create method over the numbers so every channel is built against the
 * same slot. Each channel exposes its name, label, mic gain, pad and two status flags. Snapshot
 * calls go to generic helpers typed on AnalogueInputWithMicParameterId, and gain-range setup is
 * handed to a gain adjustment handler. Disposal releases a subscription and the ownership
 * enforcer, then the base channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Instances come only from the static factory, since the constructor is private.
    /// </summary>
    internal sealed class AssistantInfoSymbolSite
        : AudioInputChannel, ITransmittedChannel, IOwnable,
            ISnapshottable<AnalogueInputWithMicParameterId>
    {
        // Fields.
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private AnalogueInputModeDeviceParameter inputModeParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadFlag;
        private LatchingFlagDeviceParameter latchingFlag;
        private GainAdjustmentHandler gainAdjustmentHandler;
        private IDisposable subscription;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputWithMicParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        private GainDeviceParameter micGainParameter;
        private SwitchDeviceParameter padParameter;
        // Static fields.
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        // Private constructor.
        private AssistantInfoSymbolSite(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dynamic))
        {
        }

        [NotNull]
        public static AssistantInfoSymbolSite[] LoadBuilderAndSaveStream([NotNull] Slot activeSession, ushort parentLock, ushort optionsCache = 1)
        {
            // The closure carries the slot, so every Create call in the projection uses the same
            // slot.
            var closure = new SlotClosure();
            closure.slot = activeSession;
            // Range takes the start first and the count second, so optionsCache 1 with parentLock
            // 8 gives channels 1 through 8, and a count of 0 gives an empty array; ushort inputs
            // keep the range inside int bounds, and ToArray runs Create once per number in
            // ascending order.
            return Enumerable.ToArray(Enumerable.Select(Enumerable.Range(optionsCache, parentLock), new Func<int, AssistantInfoSymbolSite>(closure.Create)));
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithMic.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;
        EnumeratedParametersCollection<AnalogueInputWithMicParameterId> ISnapshottable<AnalogueInputWithMicParameterId>.SnapshotParameters => snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot<AnalogueInputWithMicParameterId>();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot<AnalogueInputWithMicParameterId>(snapshot);
        public override StringDeviceParameter NameParameter => nameParameter;
        public override StringDeviceParameter LabelParameter => labelParameter;
        internal GainDeviceParameter MicGainParameter { get => micGainParameter; private set => micGainParameter = value; }
        private SwitchDeviceParameter PadParameter { get => padParameter; set => padParameter = value; }

        public void PublishNetworkAndSaveStream(IntDeviceParameter activeSession)
        {
            // Passes null as the first argument and the given int parameter as the second to the
            // handler's range configuration.
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, activeSession);
        }

        /// <summary>
        /// Builds a new two-element array on every read, with the overload flag first and the
        /// latching flag second.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream => new BoolDeviceParameter<bool>[] { signalOverloadFlag, latchingFlag };
        public override SeverityTraceSource Trace => trace;
        public override DomainId? OwnershipDomainId => DomainId.Transient;

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even when disposing the subscription or the
            // enforcer throws; when disposing is false, only the base cleanup runs.
            try
            {
                if (disposing)
                {
                    // The subscription is released before the enforcer, and the enforcer is
                    // disposed through HardwareObject.
                    subscription.Dispose();
                    ((HardwareObject)ownershipEnforcer).Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private sealed class SlotClosure
        {
            public Slot slot;
            public SlotClosure() { }

            [NotNull]
            internal AssistantInfoSymbolSite Create(int channelNumber)
            {
                return new AssistantInfoSymbolSite(this.slot, channelNumber);
            }
        }
    }
}
