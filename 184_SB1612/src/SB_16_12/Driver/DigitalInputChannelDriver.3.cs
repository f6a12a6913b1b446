/*
 * Builds the digital input channels of an SB_16_12 slot as AudioInputChannel objects and lets each
 * one report its number, parameters, snapshot and ownership context. Create walks a range of
 * channel pairs and makes one RensaviaAudioChannelDomainsProvider per pair with IoStyle.INPUT. It
 * then constructs one driver for each channel number the pair yields. Each constructor works out
 * the channel's mono number once, from its network IO index and its first component's index.
 * Snapshot calls are passed on to the TempestDante snapshotting helpers, and the ownership context
 * is read through a LocalOwnershipEnforcer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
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
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;
        private readonly ushort number;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        /// <summary>
        /// Yields null while no ownership enforcer is set, because of the null-conditional access.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer?.OwnershipContext;

        /// <summary>
        /// Private, so instances come only from Create; the base constructor runs first, so NetIO
        /// and NetComponents are read after it, and First() throws if NetComponents is empty.
        /// </summary>
        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }

        /// <summary>
        /// One trace source shared by every input channel driver and returned by Trace.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");
        /// <summary>
        /// Visits count / 2 pairs starting at firstPair: for firstPair 3 and count 4 it visits
        /// pairs 3 and 4, and the length assertion then requires those two pairs to yield four
        /// channels together; an odd count is rounded down by the division.
        /// </summary>
        public static DigitalInputChannelDriver[] Create(Slot slot, ushort firstPair, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var returnValue = Enumerable.Range(firstPair, count / 2)
            .SelectMany(pair =>
            {
                // One provider per pair is shared by every channel the pair yields, and each
                // channel asks it for its own domains provider.
                var pairDomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.INPUT, 1);
                return RensaviaAudioHelpers.NumbersInPair.Select(channel => new DigitalInputChannelDriver(pairDomainsProvider.GetDomainsProvider(channel)));
            }).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }

        protected override string ParameterNamePrefix => "SB_16_12.DigitalInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return this.parametersBuilder; }

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters => this.snapshotParameters;
        /// <summary>
        /// Passes the call on with the type argument fixed to DigitalInputParameterId, which
        /// matches the ISnapshottable&lt;DigitalInputParameterId&gt; this class implements.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<DigitalInputParameterId>(this);
        }
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<DigitalInputParameterId>(this, snapshot);
        }

        public override ushort Number { get { return this.number; } }
        public override StringDeviceParameter NameParameter => this.nameParameter;

        public override StringDeviceParameter LabelParameter => this.labelParameter;

        public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Sealed, so every input channel reports the SPARE_DEVICE domain, whatever its pair or
        /// slot.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.SPARE_DEVICE;
    }
}
