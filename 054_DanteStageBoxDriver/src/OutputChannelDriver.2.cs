using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provide IO parameter and driver implementation for a single output channel.
    /// </summary>
    internal sealed class OutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>
    {
        #region Constants and Fields

        /// <summary>
        /// Returned as is by GetRenraTroDeviceParametersBuilder; nothing in this class assigns it.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_ionInfoList;
        // Defines the parameter collection so we can determine which parameters of this object instance should be part of a snapshot and which should be ignored or applied in a certain order
        private EnumeratedParametersCollection<AnalogueOutputParameterId> m_parameters;
        /// <summary>
        /// Exposed through PolarityInvert, which is typed as BoolDeviceParameter&lt;bool&gt;; the
        /// property relies on SwitchDeviceParameter being convertible to that type.
        /// </summary>
        private SwitchDeviceParameter m_polarityInvert;
        private StringDeviceParameter m_label;
        private StringDeviceParameter m_name;

        #endregion

        #region  Private static fields

        /// <summary>
        /// One trace source is shared by every output channel instance.
        /// </summary>
        [NotNull]
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        #endregion

        #region  Private constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputChannelDriver"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="index">The index.</param>
        private OutputChannelDriver([NotNull] Slot slot, int index)
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    index,
                    1,
                    PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Static))
        {
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Create and initialise all instances of the <see cref="OutputChannelDriver"/>
        /// </summary>
        /// <param name="slot">The slot configuration to initialise the instances with.</param>
        /// <param name="count">The numer of instances that we are to returned</param>
        /// <returns>The array of all the objects.</returns>
        [NotNull]
        [PublicAPI]
        public static OutputChannelDriver[] Create(
            [NotNull] Slot slot,
            ushort count)
        {
            // A null slot would be passed into every channel's domains builder.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel indices are 1-based. For example, count 4 gives indices 1, 2, 3 and 4. A
            // count of 0 gives an empty array.
            OutputChannelDriver[] returnValue =
                Enumerable.Range(
                    start: 1,
                    count: count)
                .Select(
                    selector: c =>
                        new OutputChannelDriver(
                            slot: slot,
                            index: c))
                .ToArray();

            // Each element of the range maps to exactly one channel, so the length always equals
            // count.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }
        #endregion

        #region CommonIODevice overrides

        /// <summary>
        /// Gets the common parameter name prefix.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "Base class doesn't implement routines.")]
        [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression",
            Justification =
                "Reported as an unnecessary suppression but it is necessary (see CA1065 above).")]
        protected override string ParameterNamePrefix => "DanteStageBox.AnalogueOutput.";

        /// <summary>
        /// Gets the builder for all the user settable parameters of the network object.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // Returns the stored field without building anything; it is null until something
            // assigns it.
            return m_ionInfoList;
        }

        /// <summary>
        /// Explicit interface property to all the user settable parameters of the network object.
        /// </summary>
        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
        {
            // This collection decides which parameters are snapshotted or skipped, and in what
            // order they are applied.
            get { return m_parameters; }
        }

        /// <summary>
        /// Take a snapshot of the network object. This contains all the user settable parameters of the network object.
        /// </summary>
        /// <returns></returns>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The generic helper takes the parameters from SnapshotParameters, so the result
            // depends on m_parameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<AnalogueOutputParameterId>(this);
        }

        /// <summary>
        /// Explicit interface to boolean value so we know when the generated snapshotting code has run so we can access it.
        /// </summary>
        /// <param name="snapshot"></param>
        /// <returns></returns>
        bool ISnapshottable.ApplySnapshot([NotNull] Snapshot snapshot)
        {
            // The return value reports whether the snapshot was applied.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<AnalogueOutputParameterId>(this, snapshot);
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        [NotNull]
        public override StringDeviceParameter NameParameter 
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the label for the device
        /// </summary>
        [NotNull]
        public override StringDeviceParameter LabelParameter
        {
            get { return m_label; }
        }

        #endregion

        #region Interface property


        /// <summary>
        /// Gets the polarity invert parameter.
        /// </summary>
        /// <value>The polarity invert parameter.</value>
        [NotNull]
        public BoolDeviceParameter<bool> PolarityInvert
        {
            get
            {
                return m_polarityInvert;
            }
        }

        /// <summary>
        /// Gets the trace object.
        /// </summary>
        /// <value>The trace object.</value>
        [NotNull]
        public override SeverityTraceSource Trace => s_trace;

        #endregion
    }
}
