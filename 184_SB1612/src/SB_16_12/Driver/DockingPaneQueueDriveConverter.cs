using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Concrete type representing a single SB_16_12 analogue output.
    /// </summary>
    /// <preliminary />
    internal sealed class DockingPaneQueueDriveConverter : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>
    {
        private IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        #region -- Constructors -- //---------------------------------------------------------------------
        #region -- Factories -- //---------------------------------------------------------------------
        /// <summary>
        /// Factory method for instantiating one or more <see cref="T:SB_16_12.Driver.AnalogueOutputChannelDriver" /> objects.
        /// </summary>
        /// <param name="slot">Slot that the newly created objects will be installed into.</param>
        /// <param name="index">Zero-based index, within the slot, of the first instance that will be created.</param>
        /// <param name="count">Number of instances to create.  Must be a positive integer.</param>
        /// <returns>An array of <see cref="T:SB_16_12.Driver.AnalogueOutputChannelDriver" /> objects.</returns>
        public static DockingPaneQueueDriveConverter[] CheckBookmarkAndAddCommand(Slot slot, ushort index, ushort count)
        {
            // A null slot is only caught by this assertion and is not rechecked before
            // construction.
            PriroraAssert.Assert(slot != null, "slot != null");
            // The ushort index and count are widened to int, so channel indices can pass 65535
            // without wrapping. A count of zero gives an empty array.
            var returnValue = Enumerable.Range(index, count).Select(channelIndex => new DockingPaneQueueDriveConverter(slot, channelIndex)).ToArray();
            // One channel is made per index in the range, so the length always matches count.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }
        #endregion
        #region -- Construction and Destruction -- //---------------------------------------------------------------------
        /// <summary>
        /// The builder covers a single channel at the given index, styled as an analogue output.
        /// </summary>
        private DockingPaneQueueDriveConverter(Slot slot, int index)
            : base(new AudioChannelDomainsBuilder(slot, index, 1, RoutingAssignerArgs.IoStyle.AnalogOutput))
        {
        }
        #endregion
        #endregion
        #region -- Methods -- //---------------------------------------------------------------------
        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // This returns the field as is; nothing here assigns it, so it can be null.
            return renraTroDeviceParametersBuilder;
        }
        #endregion
        #region -- Properties -- //---------------------------------------------------------------------
        /// <summary>
        /// This prefix keeps output parameter names apart from the input drivers'
        /// "SB_16_12.AnalogueInput." prefix.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_16_12.AnalogueOutput.";
        /// <summary>
        /// Returns a parameters collection whose items comprise a snapshot-based store of the parameters managed by this instance, keyed by <see cref="T:SB_16_12.AnalogueOutputParameterId" />.
        /// </summary>
        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// The default Name parameter (<see cref="M:PRIRORA.IODevice.Parameter.DeviceParameter.FetchValue" /> returns <c>null</c>).
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        /// <summary>
        /// Name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter => nameParameter;
        #endregion
        #region -- Snapshot Handling -- //---------------------------------------------------------------------
        /// <inheritdoc />
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The snapshot is keyed by AnalogueOutputParameterId and drawn from
            // SnapshotParameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<AnalogueOutputParameterId>(this);
        }

        /// <inheritdoc />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The success flag from the shared extension is returned unchanged.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<AnalogueOutputParameterId>(this, snapshot);
        }
        #endregion
        #region -- Shared Analogue Input/Output  Driver Functionality -- //
        /// <summary>
        /// The trace source.
        /// </summary>
        public override SeverityTraceSource Trace => trace;
        #endregion
    }
}
