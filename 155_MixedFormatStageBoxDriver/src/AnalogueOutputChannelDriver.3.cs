/*
 * Drives one analogue output channel of a stage-box slot on top of AudioOutputChannel, adding only
 * snapshot support. Unlike the input drivers, it has no ownership, overload-flag or dispose
 * members of its own. Channels come from the static CreateChannels factory, and snapshot calls
 * through the non-generic interface go to the class's own TakeSnapshot and ApplySnapshot.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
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
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueOutputChannelDriver
        : AudioOutputChannel
        , ISnapshottable<AnalogueOutputParameterId>
    {
        private IBuildsRenraTroDeviceParameters parametersBuilder;

        /// <summary>
        /// One static trace source serves every output channel and is returned by Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");
        private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;

        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// Indices always start at 1 here, so count 3 yields channels 1, 2 and 3. The asserts check
        /// that the slot is non-null before building and that the array holds exactly count
        /// non-null entries after.
        /// </summary>
        public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var result = Enumerable.Range(1, count).Select(index => new AnalogueOutputChannelDriver(slot, index)).ToArray();
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return result;
        }

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueOutput.";

        /// <summary>
        /// Private, so CreateChannels is the only entry point. The domains builder is marked as an
        /// output rather than an input.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Output)) { }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersBuilder;
        }

        /// <summary>
        /// Explicit interface implementations are not callable by name on the class, so
        /// this.TakeSnapshot() reaches another member instead of recursing.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        public override StringDeviceParameter NameParameter { get; }
        public override StringDeviceParameter LabelParameter { get; }

        public override SeverityTraceSource Trace => traceSource;
    }
}
