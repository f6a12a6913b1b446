/*
 * Represents analogue output channels of a slot as audio output channels that take part in
 * snapshots. Unlike the input channel classes, they are not ownable or transmitted, and they build
 * their domains with point-to-point I/O style. A static factory numbers channels from 1 and
 * creates each one through a closure holding the slot, then checks the result with assertions.
 * Snapshot calls are forwarded to generic helpers typed on AnalogueOutputParameterId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Passes IoStyle.PointToPoint to its domains builder, where the input channel classes pass
    /// Dynamic, and has no Dispose override because it holds no enforcer or subscription.
    /// </summary>
    internal sealed class BuilderTreeSymbolSite
        : AudioOutputChannel,
            ISnapshottable<AnalogueOutputParameterId>
    {
        // Fields.
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        // Static fields.
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

        // Private constructor.
        private BuilderTreeSymbolSite(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.PointToPoint))
        {
        }

        [NotNull]
        public static BuilderTreeSymbolSite[] LoadBuilderAndSaveStream([NotNull] Slot activeSession, ushort parentLock)
        {
            var closure = new SlotClosure();
            closure.slot = activeSession;
            // Checks the slot before any channel is built, which backs the NotNull contract on the
            // parameter.
            PriroraAssert.Assert(closure.slot != null, "slot != null");
            // Numbering always starts at 1 here, so parentLock 4 gives channels 1 to 4 and 0 gives
            // an empty array without calling Create.
            var returnValue = Enumerable.ToArray(Enumerable.Select(Enumerable.Range(1, parentLock), new Func<int, BuilderTreeSymbolSite>(closure.Create)));
            // Confirms that there is one channel per requested number and that Create returned no
            // null entries.
            PriroraAssert.Assert(returnValue.Length == parentLock, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll<BuilderTreeSymbolSite>(returnValue, (BuilderTreeSymbolSite c) => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
        }

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueOutput.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;
        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot<AnalogueOutputParameterId>();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot<AnalogueOutputParameterId>(snapshot);
        public override StringDeviceParameter NameParameter => nameParameter;
        public override StringDeviceParameter LabelParameter => labelParameter;
        public override SeverityTraceSource Trace => trace;
        private sealed class SlotClosure
        {
            public Slot slot;
            public SlotClosure() { }

            [NotNull]
            internal BuilderTreeSymbolSite Create(int channelNumber)
            {
                return new BuilderTreeSymbolSite(this.slot, channelNumber);
            }
        }
    }
}
