/*
 * Models the device's analogue output channels. A static factory builds a numbered run of output
 * drivers for one slot. Each driver exposes name parameters, a switch parameter and a snapshot
 * parameter set to the audio-output and snapshot layers. Its non-generic ISnapshottable members
 * forward to the TakeSnapshot and ApplySnapshot available on the instance.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable ConvertToAutoPropertyWhenPossible

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Defines the analogue output capabilities of the device.
    /// </summary>
    internal sealed class ImageTokenActivityQueue : AudioOutputChannel,
        ISnapshottable<AnalogueOutputParameterId>
    {
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        private SwitchDeviceParameter switchParameter;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        /// <summary>
        /// Each channel gets its own AudioChannelDomainsBuilder in output style for the slot and
        /// channel index; the private constructor leaves creation to OpenQueueAndFindStore.
        /// </summary>
        private ImageTokenActivityQueue(Slot pSlot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(pSlot, channelIndex, 1, IoStyle.Output)) { }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// Channel indices are one-based: a count of 3 creates channels 1, 2 and 3, unlike the
        /// compensated-input factory, which starts at an index the caller supplies. A count of 0
        /// returns an empty array.
        /// </summary>
        public static ImageTokenActivityQueue[] OpenQueueAndFindStore(
            Slot pSlot, ushort count)
        {
            PriroraAssert.Assert(pSlot != null, "slot != null");

            // ToArray forces creation now, so each call builds new channel objects rather than a
            // lazy sequence that would rebuild them on every enumeration.
            var startShadowConfig = Enumerable.Range(1, count)
                    .Select(index =>
                        new ImageTokenActivityQueue(pSlot, index)
                    ).ToArray();

            PriroraAssert.Assert(startShadowConfig.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(startShadowConfig, c => c != null),
                "PriroraAssert.ForAll(returnValue, c => c != null)");

            return startShadowConfig;
        }
        protected override string ParameterNamePrefix => "DanteStageBox.AnalogueOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }
        EnumeratedParametersCollection<AnalogueOutputParameterId>
            ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters =>
                snapshotParameters;
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // Returns ApplySnapshot's result unchanged, so the caller sees the same success flag.
            return this.ApplySnapshot(snapshot);
        }

        #region AudioOutputChannel Friend Methods
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;
        public override StringDeviceParameter NameParameter => nameParameter;
        /// <summary>
        /// Returns switchParameter typed as BoolDeviceParameter&lt;bool&gt; for callers of the
        /// audio-output channel.
        /// </summary>
        public BoolDeviceParameter<bool> SaveTextFileAndFindStore =>
            switchParameter;
        #endregion AudioOutputChannel Friend Methods
        #region Abstract Properties

        /// <summary>
        /// All output channels share this one static trace source.
        /// </summary>
        public override SeverityTraceSource Trace => trace;
        #endregion
    }
}
