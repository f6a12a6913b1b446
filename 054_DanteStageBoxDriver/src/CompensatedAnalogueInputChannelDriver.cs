/*
 * Creates and exposes the driver for a single compensated analogue input channel. Create builds a
 * batch of these drivers that share one slot and one transmit-channel offset. Each instance hands
 * out its mic gain handler and gain parameter through IActionCollection, and its name, label and
 * trace through the base overrides. MultipleDeviceDriver.HandleBuiltAndRegisteredIO casts its
 * inputs to IActionCollection so that Constants.ConfigureParameters can set up their gain ranges.
 * It then gathers every input's LocalOwnershipRefreshParameters into its local-ownership derived
 * parameter.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provide IO parameter and driver implementation for a single analogue input.
    /// </summary>
    internal sealed class CompensatedAnalogueInputChannelDriver : AudioInputChannel, IActionCollection
    {
        #region Constants and Fields

        /// <summary>
        /// Returned by GetRenraTroDeviceParametersBuilder; nothing in this class assigns it.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_ionInfoList;
        private SwitchDeviceParameter m_polarityInvert;
        private SignalOverloadFlagDeviceParameter m_peakFlagNeg;
        private LatchingFlagDeviceParameter m_fetFlagNeg;
        private GainAdjustmentHandler m_micAmplifier;
        private GainAdjustmentHandler m_lineAmplifier;
        private GainDeviceParameter m_gainDevice;
        private uint m_offset;
        private StringDeviceParameter m_label;
        private StringDeviceParameter m_name;

        #endregion

        #region  Private static fields

        /// <summary>
        /// A single trace source, shared by every channel instance and returned by the Trace
        /// override.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        #endregion
        #region  Private constructors

        /// <summary>
        /// The constructor is private, so Create is the only way to build instances, and every
        /// instance then gets its offset assigned there.
        /// </summary>
        private CompensatedAnalogueInputChannelDriver(Slot slot, int index)
            : base(
                slot,
                index,
                true)
        {
        }

        #endregion
        #region Public static methods

        /// <summary>
        /// Channel indices start at count and run for configuredMicChannelCount entries. For
        /// example, count 8 and configuredMicChannelCount 4 give channels 8, 9, 10 and 11. A zero
        /// configuredMicChannelCount yields an empty array.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public static CompensatedAnalogueInputChannelDriver[] Create(
            Slot slot,
            ushort count,
            ushort configuredMicChannelCount,
            [NotNull] DanteChannelRanges danteChannelRange
            )
        {
            // Both arguments are dereferenced or passed on below, so they are asserted first.
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRange != null, "danteChannelRange != null");

            // The offset is read once, so every channel in the batch gets the same transmit
            // starting offset, not a per-channel value.
            var offset = danteChannelRange.TxChannels.StartingOffset;

            // The object initializer sets CompensatedChannelsOffset right after construction,
            // before the array is materialised.
            CompensatedAnalogueInputChannelDriver[] returnValue =
                Enumerable.Range(count, configuredMicChannelCount)
                .Select(
                    c =>
                    new CompensatedAnalogueInputChannelDriver(slot, c)
                    {
                        CompensatedChannelsOffset = offset
                    })
                .ToArray();

            // The length check compares against configuredMicChannelCount, because that value, not
            // count, sets how many elements Enumerable.Range produces.
            PriroraAssert.Assert(returnValue.Length == configuredMicChannelCount, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Gets the common parameter name prefix.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "Base class doesn't implement routines.")]
        [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression",
            Justification =
                "Reported as an unnecessary suppression but it is necessary (see CA1065 above).")]
        protected override string ParameterNamePrefix => "DanteStageBox.CompensatedAnalogueInput.";

        /// <summary>
        /// Gets the builder for all the user settable parameters of the network object.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_ionInfoList;
        }

        /// <summary>
        /// This iterator always yields exactly one handler. ConfigureParameters loops over it, so
        /// each channel receives one ConfigureDeviceGainRangeModifiers call per configuring pass.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> IActionCollection.MicGainParameter
        {
            get
            {
                yield return m_micAmplifier;
            }
        }

        void IActionCollection.ConfigureAutoPadEnableParameter(SwitchDeviceParameter autoPad)
        {
        }

        GainDeviceParameter IActionCollection.GainDeviceParameter
        {
            get { return m_gainDevice; }
        }


        /// <summary>
        /// This value is set by Create from the channel range's TxChannels.StartingOffset.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get { return m_offset; }
            set { m_offset = value; }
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

        #region Public properties
        /// <summary>
        /// Gets the parameters that this object refresh when local ownership is established.
        /// </summary>
        /// <value>The parameters that this object refresh.</value>
        public IEnumerable<BoolDeviceParameter<bool>> LocalOwnershipRefreshParameters
        {
            get
            {
                // Each call allocates a new array in a fixed order: the peak overload flag first,
                // then the FET latching flag. RegisterLocalOwnershipRefreshParameters flattens
                // these arrays across all inputs in input order.
                return new BoolDeviceParameter<bool>[]
                {
                    m_peakFlagNeg,
                    m_fetFlagNeg
                };
            }
        }

        #endregion

        /// <summary>
        /// Gets the trace object.
        /// </summary>
        /// <value>The trace object.</value>
        [NotNull]
        public override SeverityTraceSource Trace => s_trace;
    }
}
