/*
 * Represents plain analogue input channels of a slot as ownable, transmitted, snapshottable audio
 * input channels with no gain parameter of their own. A static factory creates one channel per
 * number in a range, through a closure class that holds the slot for each Create call. Each
 * channel exposes its overload and latching flags, name and label, and forwards snapshot calls to
 * generic helpers typed on AnalogueInputParameterId. It takes its ownership context from a local
 * ownership enforcer, which Dispose releases before the base channel.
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
    internal sealed class ReferenceTypeSymbolSite
        : AudioInputChannel, ITransmittedChannel, IOwnable,
            ISnapshottable<AnalogueInputParameterId>
    {
        // Fields.
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private SignalOverloadFlagDeviceParameter signalOverloadFlag;
        private LatchingFlagDeviceParameter latchingFlag;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        // Static fields.
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        // Private constructor.
        private ReferenceTypeSymbolSite(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dynamic))
        {
        }

        [NotNull]
        public static ReferenceTypeSymbolSite[] LoadBuilderAndSaveStream([NotNull] Slot activeSession, ushort parentLock, ushort optionsCache = 1)
        {
            var closure = new SlotClosure();
            closure.slot = activeSession;
            // Range takes the start first and the count second, so optionsCache 3 with parentLock
            // 2 builds channels 3 and 4, and a zero count returns an empty array without calling
            // Create.
            return Enumerable.ToArray(Enumerable.Select(Enumerable.Range(optionsCache, parentLock), new Func<int, ReferenceTypeSymbolSite>(closure.Create)));
        }

        /// <summary>
        /// Delegates to the ownership enforcer, the same object that Dispose releases.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInput.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;
        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot<AnalogueInputParameterId>();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot<AnalogueInputParameterId>(snapshot);
        public override StringDeviceParameter NameParameter => nameParameter;
        public override StringDeviceParameter LabelParameter => labelParameter;
        /// <summary>
        /// Builds a fresh array on each read, with the overload flag ahead of the latching flag.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream => new BoolDeviceParameter<bool>[] { signalOverloadFlag, latchingFlag };
        public override SeverityTraceSource Trace => trace;
        public override DomainId? OwnershipDomainId => DomainId.Transient;

        protected override void Dispose(bool disposing)
        {
            // base.Dispose sits in the finally block, so the base cleanup runs even if the
            // enforcer's disposal throws; when disposing is false, the enforcer is not touched.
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
            internal ReferenceTypeSymbolSite Create(int channelNumber)
            {
                return new ReferenceTypeSymbolSite(this.slot, channelNumber);
            }
        }
    }
}
