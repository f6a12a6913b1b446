using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Concrete type representing a single SB_16_12 compensated input.
    /// </summary>
    /// <preliminary />
    internal sealed class PaneLayoutDriveConverter : AudioInputChannel, ITransmittedChannel
    {
        private IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
        private SwitchDeviceParameter phantomPowerParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadParameter;
        private LatchingFlagDeviceParameter latchingFlagParameter;
        private GainAdjustmentHandler micGainAdjustmentHandler;
        private GainAdjustmentHandler lineGainAdjustmentHandler;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        private GainDeviceParameter micGainParameter;
        private CompensatedGainDeviceParameter micGainCompensationPointParameter;
        private SwitchDeviceParameter padParameter;
        private GainDeviceParameter lineGainParameter;
        private CompensatedGainDeviceParameter lineGainCompensationPointParameter;

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");
        #region -- Constructors -- //---------------------------------------------------------------------
        #region -- Factories -- //---------------------------------------------------------------------
        /// <summary>
        /// The compensated prefix is kept distinct from "SB_16_12.AnalogueInput.", so parameter
        /// names of the two input kinds do not clash.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_16_12.CompensatedAnalogueInput.";

        /// <summary>
        /// Factory method for instantiating one or more <see cref="T:SB_16_12.Driver.CompensatedInputChannelDriver" /> objects.
        /// </summary>
        /// <param name="slot">Slot that the newly created objects will be installed into.</param>
        /// <param name="index">Zero-based index, within the slot, of the first instance that will be created.</param>
        /// <param name="count">Number of instances to create.  Must be a positive integer.</param>
        /// <returns>An array of <see cref="T:SB_16_12.Driver.CompensatedInputChannelDriver" /> objects.</returns>
        public static PaneLayoutDriveConverter[] CheckBookmarkAndAddCommand(Slot slot, ushort index, ushort count)
        {
            // A null slot is caught only by this assertion.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Widening to int means index plus count can go past the ushort range without
            // wrapping. A count of zero returns an empty array.
            var returnValue = Enumerable.Range(index, count).Select(channelIndex => new PaneLayoutDriveConverter(slot, channelIndex)).ToArray();
            // Each index yields one channel, so this matches count unless the projection filters.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
            return returnValue;
        }
        #endregion
        #region -- Construction and Destruction -- //---------------------------------------------------------------------
        /// <summary>
        /// This uses the compensated domains builder but keeps the analogue input routing style,
        /// one channel per driver.
        /// </summary>
        private PaneLayoutDriveConverter(Slot slot, int index)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, index, 1, RoutingAssignerArgs.IoStyle.AnalogInput))
        {
        }
        #endregion
        #endregion
        #region -- Methods -- //---------------------------------------------------------------------
        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // This returns the field unchanged; nothing in this class assigns it, so it can be
            // null.
            return renraTroDeviceParametersBuilder;
        }
        #endregion
        #region -- Properties -- //---------------------------------------------------------------------
        /// <summary>
        /// Gets the boolean parameter that controls the phantom power state for the receiver microphone.
        /// </summary>
        public BoolDeviceParameter<bool> SortPaneAndAddCommand => phantomPowerParameter;

        /// <summary>
        /// The default Name parameter (<see cref="M:PRIRORA.IODevice.Parameter.DeviceParameter.FetchValue" /> returns <c>null</c>).
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        /// <summary>
        /// Name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Gets the parameter that controls the mic gain level.
        /// </summary>
        internal GainDeviceParameter MicGainParameter
        {
            get => micGainParameter;
            private set
            {
                micGainParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the level of mic gain compensation.
        /// </summary>
        private CompensatedGainDeviceParameter MicGainCompensationPointParameter
        {
            get => micGainCompensationPointParameter;
            set
            {
                micGainCompensationPointParameter = value;
            }
        }

        /// <summary>
        /// Gets the boolean parameter that controls the insertion of 20 dB pad at the analogue input pre-amplifier.
        /// </summary>
        private SwitchDeviceParameter PadParameter
        {
            get => padParameter;
            set
            {
                padParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the line gain level.
        /// </summary>
        internal GainDeviceParameter LineGainParameter
        {
            get => lineGainParameter;
            private set
            {
                lineGainParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the level of line gain compensation.
        /// </summary>
        private CompensatedGainDeviceParameter LineGainCompensationPointParameter
        {
            get => lineGainCompensationPointParameter;
            set
            {
                lineGainCompensationPointParameter = value;
            }
        }
        #endregion
        #region -- Implementation of ICompensatedChannel -- //---------------------------------------------------------------------

        /// <summary>
        /// Associates one or more expected device (hardware) parameters with corresponding, pre-existing, device parameters.
        /// </summary>
        /// <param name="gainRange">The target gain range in decibels.</param>
        public void FindProjectAndAddCommand(IntDeviceParameter gainRange)
        {
            // The gain range is asserted non-null before both handlers receive it.
            PriroraAssert.Assert(gainRange != null);
            // Mic and line handlers are set up with the same range, each with a null first
            // argument.
            micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRange);
            lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRange);
        }

        /// <summary>
        /// The domain is fixed to Dante. Unlike the analogue input driver, this class does not
        /// implement IOwnable.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Dante;
        #endregion

        /// <summary>
        /// Returns the device parameters that control the Mic/Line Mode Auto/Read-Only switches, that are available for this activity channel.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> EnableProjectAndAddCommand => new BoolDeviceParameter<bool>[] { signalOverloadParameter, latchingFlagParameter };

        #region -- Shared Analogue Input/Output Driver Functionality -- //---------------------------------------------------------------------
        /// <summary>
        /// The trace source.
        /// </summary>
        public override SeverityTraceSource Trace => trace;
        #endregion
    }
}
