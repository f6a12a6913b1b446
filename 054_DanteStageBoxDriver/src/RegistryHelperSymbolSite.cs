/*
 * Represents the analogue audio outputs of a slot, one instance per output, each built through an
 * AudioChannelDomainsBuilder in the one-channel style. Instances can only be created in batches
 * through LoadBuilderAndSaveStream, which numbers them from one. The non-generic snapshot members
 * forward to this.TakeSnapshot and this.ApplySnapshot, while the snapshot parameter set and the
 * name, label and switch parameters are read from private fields.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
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
    using ISnapshottable = PRIRORA.IODevice.Snapshotting.ISnapshottable;

    /// <summary>
    /// Provides hardware I/O control access to a DSB Analogue Output audio device.
    /// </summary>
    internal sealed class RegistryHelperSymbolSite : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Shared by all output instances and returned by the Trace override.
        /// </summary>
        private static readonly SeverityTraceSource Trace1 = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        private IBuildsRenraTroDeviceParameters parametersBuilder;
        /// <summary>
        /// Exposed through HideTeltanexAndSaveStream, typed there as its
        /// BoolDeviceParameter&lt;bool&gt; base.
        /// </summary>
        private SwitchDeviceParameter switchParameter;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryHelperSymbolSite"/> class.
        /// </summary>
        /// <param name="slot">
        /// The device slot for this device.
        /// </param>
        /// <param name="indexOnHost">
        /// The index of this output on the DSB Host (one-based).
        /// </param>
        private RegistryHelperSymbolSite(Slot slot, int indexOnHost)
            : base(new AudioChannelDomainsBuilder(slot, indexOnHost, 1, IoStyle.OneChannel))
        {
        }

        /// <summary>
        /// Creates the analogue outputs of a slot, indexed from one.
        /// </summary>
        public static RegistryHelperSymbolSite[] LoadBuilderAndSaveStream(
            Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range(1, count) yields indices 1 to count, so a count of 3 creates
            // outputs 1, 2 and 3, and a count of 0 returns an empty array. Because count is a
            // ushort it can never be negative, so Range cannot throw for a negative count.
            var result = Enumerable.Range(1, count)
                .Select(index => new RegistryHelperSymbolSite(slot, index)).ToArray();

            // Post-conditions: exactly one non-null output for each requested index.
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return result;
        }

        protected override string ParameterNamePrefix
        {
            get { return "DanteStageBox.AnalogueOutput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.parametersBuilder;
        }

        #region Snapshottable implementation

        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
        {
            get
            {
                return this.snapshotParameters;
            }
        }

        /// <summary>
        /// Both snapshot members forward without adding any logic; ISnapshottable here is the
        /// non-generic alias from the using block.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        #endregion Snapshottable implementation

        public override StringDeviceParameter NameParameter
        {
            get
            {
                return this.nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                return this.labelParameter;
            }
        }

        /// <summary>
        /// Returns the switch field typed as BoolDeviceParameter&lt;bool&gt;, so callers see it as
        /// a plain boolean parameter.
        /// </summary>
        public BoolDeviceParameter<bool> HideTeltanexAndSaveStream
        {
            get
            {
                return this.switchParameter;
            }
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return Trace1;
            }
        }
    }
}
