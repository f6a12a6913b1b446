/*
 * Represents analogue input channels of a slot that carry a line gain parameter, as ownable,
 * transmitted, snapshottable audio input channels. The static factory maps a closure's Create
 * method over a range of channel numbers, so every channel shares the slot. Each channel exposes
 * its name, label, line gain and two status flags, and forwards snapshot calls to generic helpers
 * typed on AnalogueInputWithLineGainParameterId. Gain-range configuration is handed to a gain
 * adjustment handler. The ownership context comes from a local enforcer, which Dispose releases
 * before the base channel.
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
    /// Unlike the mic input class, this class holds a line gain parameter and has no subscription
    /// or pad parameter, so its disposal has only the enforcer to release.
    /// </summary>
    internal sealed class StreamLayoutSymbolSite
        : AudioInputChannel, ITransmittedChannel, IOwnable,
            ISnapshottable<AnalogueInputWithLineGainParameterId>
    {
        // Fields.
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private SignalOverloadFlagDeviceParameter signalOverloadFlag;
        private LatchingFlagDeviceParameter latchingFlag;
        private GainAdjustmentHandler gainAdjustmentHandler;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        private GainDeviceParameter lineGainParameter;
        // Static fields.
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        // Private constructor.
        private StreamLayoutSymbolSite(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dynamic))
        {
        }

        [NotNull]
        public static StreamLayoutSymbolSite[] LoadBuilderAndSaveStream([NotNull] Slot activeSession, ushort parentLock, ushort optionsCache = 1)
        {
            var closure = new SlotClosure();
            closure.slot = activeSession;
            // With the default start of 1 and parentLock 16, channels 1 to 16 are created in
            // order; each Create call receives the number and the closure's slot.
            return Enumerable.ToArray(Enumerable.Select(Enumerable.Range(optionsCache, parentLock), new Func<int, StreamLayoutSymbolSite>(closure.Create)));
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithLine.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;
        EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> ISnapshottable<AnalogueInputWithLineGainParameterId>.SnapshotParameters => snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot<AnalogueInputWithLineGainParameterId>();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot<AnalogueInputWithLineGainParameterId>(snapshot);
        public override StringDeviceParameter NameParameter => nameParameter;
        public override StringDeviceParameter LabelParameter => labelParameter;
        /// <summary>
        /// Read access is internal, and only this class can replace the parameter.
        /// </summary>
        internal GainDeviceParameter LineGainParameter { get => lineGainParameter; private set => lineGainParameter = value; }

        public void PublishNetworkAndSaveStream(IntDeviceParameter activeSession)
        {
            // Passes null as the first argument and the int parameter as the second, the same call
            // the mic input class makes.
            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, activeSession);
        }

        /// <summary>
        /// Each read allocates a new array of the overload and latching flags, in that order.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream => new BoolDeviceParameter<bool>[] { signalOverloadFlag, latchingFlag };
        public override SeverityTraceSource Trace => trace;
        public override DomainId? OwnershipDomainId => DomainId.Transient;

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if releasing the enforcer throws; when
            // disposing is false, only the base is called.
            try
            {
                if (disposing)
                    ((HardwareObject)ownershipEnforcer).Dispose();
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
            internal StreamLayoutSymbolSite Create(int channelNumber)
            {
                return new StreamLayoutSymbolSite(this.slot, channelNumber);
            }
        }
    }
}
