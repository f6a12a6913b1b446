using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This class encapsulates a group of device parameters and behaviours that control and monitor the SB SuperMAD’s compensated analogue 
    /// input channels.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel, ITransmittedChannel
    {
        /// <summary>
        /// One trace source is shared by every compensated input channel.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");
        #region Component creation
        /// <summary>
        /// Creates the compensated input driver <see cref="Island"/> objects.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the component belongs to.</param>
        /// <param name="baseIndex">The zero-based  index of the first object to open.</param>
        /// <param name="count">The number of driver objects to create. </param>
        /// <returns>An array containing the driver objects.</returns>
        public static CompensatedInputChannelDriver[] Open(Slot slot, ushort baseIndex, ushort count)
        {
            // A null slot is rejected before any channel is built.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range takes an int start and count, so the ushort arguments widen without
            // loss; a count of zero gives an empty array, and for example baseIndex 0 and count 2
            // gives channels 0 and 1.
            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(baseIndex, count)
                                                .Select(index => new CompensatedInputChannelDriver(slot, index)).ToArray();

            // The constructor either returns an object or throws, so these checks only catch a
            // later change that filters or drops entries.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, driver => driver != null), "One or more result entries are null.");

            return returnValue;
        }
        #endregion

        #region Private (hardware facing) parameters
        /// <summary>
        /// Creates a <see cref="CompensatedInputChannelDriver"/> object.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the block belongs to.</param>
        /// <param name="index">The zero-based index of the block.</param>
        CompensatedInputChannelDriver(Slot slot, int index)
            : base(new CompensatedAudioChannelDomainsBuilder(
                slot,
                index,
                1,
                IoStyle.Input))
        {
        }
        #endregion

        /// <inheritdoc />
        public BoolDeviceParameter<bool> MasterControlParameter { get { return masterControl; } }

        /// <summary>
        /// This prefix keeps compensated parameter names apart from those of the plain analogue
        /// input, so the two sets of names cannot clash.
        /// </summary>
        protected override string ParameterNamePrefix { get { return "SB_32_24.CompensatedAnalogueInput."; } }

        /// <summary>
        /// Returns the stored builder as it stands, with no check that it has been assigned.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => deviceParametersBuilder;

        /// <summary>
        /// Gets a <see cref="StringDeviceParameter"/> that can be used to read but not edit the default name of this instance.
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter { get { return deviceNameParameter; } }

        /// <summary>
        /// Gets a <see cref="StringDeviceParameter"/> that can be used to read and edit the name of this instance.
        /// </summary>
        public override StringDeviceParameter NameParameter { get { return nameParameter; } }

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> for the gain setting of the MIC pad. 
        /// </summary>
        /// <remarks>
        /// The drivers provided for the SB_32 and SB_32_24 have a different gain ranges for LINE input than MIC inputs.
        /// Controllers that need to know about (or control) the maximum permissible gain should query <see cref="MicGainParameter"/>.
        /// 
        /// Because setting a MIC gain parameter automatically sets the associated LINE gain parameter (and vice versa) it follows that 
        /// a device in MIC mode will also set a valid LINE gain, and any device setting LINE gain while in MIC pad mode may find
        /// the resultant MIC gain to exceed the maximum for MIC pad mode.
        /// </remarks>
        internal GainDeviceParameter MicGainParameter { get; private set; }

        /// <summary>
        /// Gets the <see cref="CompensatedGainDeviceParameter"/> instance that controls the MIC gain compensation point.
        /// </summary>
        CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> that turns the MIC input -40dB gain pad on or off (always off for LINE).
        /// </summary>
        SwitchDeviceParameter PadParameter { get; set; }

        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> for the gain setting of the LINE inputs. 
        /// </summary>
        /// <remarks>
        /// The drivers provided for the SB_32 and SB_32_24 have a different gain ranges for LINE input than MIC inputs.
        /// This control sets the gain in LINE mode, but manages the LINE and MIC gains independently. 
        /// Controllers that need to know about the maximum permissible gain should query the device parameter that controls gain.
        /// </remarks>
        internal GainDeviceParameter LineGainParameter { get; private set; }

        /// <summary>
        /// Gets the CG set that controls gain compensation for the input gain.
        /// </summary>
        CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

        /// <summary>
        /// Configures the input gain range according to the contents of the specified <see cref="IntDeviceParameter"/>.
        /// </summary>
        /// <param name="shiftUp">An <see cref="IntDeviceParameter"/> that holds the gain-range shift-up parameters.</param>
        public void ConfigureGainRangeModifiers(IntDeviceParameter shiftUp)
        {
            // One shift-up parameter drives both handlers, so MIC and LINE ranges always shift
            // together; here MIC is configured before LINE, the reverse of the plain input driver.
            PriroraAssert.Assert(shiftUp != null);
            micGainRangeModifierHandler.ConfigureDeviceGainRangeModifiers(null, shiftUp);
            lineGainRangeModifierHandler.ConfigureDeviceGainRangeModifiers(null, shiftUp);
        }

        /// <inheritdoc />
        public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
        {
            get
            {
                // A new array is built on every read, and the order overload then latching is the
                // order consumers see.
                return new BoolDeviceParameter<bool>[]
                {
                    signalOverloadFlag,
                    latchingFlag
                };
            }
        }

        #region Private device parameters
        /// <summary>
        /// Builder for the device parameters of this object.
        /// </summary>
        IBuildsRenraTroDeviceParameters deviceParametersBuilder;
        /// <summary>
        /// Gets the interface to a CoS parameter that can enable or disable signal monitoring.
        /// </summary>
        SwitchDeviceParameter masterControl;

        /// <summary>
        /// Gets the interface to a CoS parameter that can be used by controllers to check the input's enabled mode.
        /// </summary>
        SignalOverloadFlagDeviceParameter signalOverloadFlag;
        /// <summary>
        /// Gets the interface to a CoS parameter that can be used by controllers to check whether the input has the gain pad enabled.
        /// </summary>
        LatchingFlagDeviceParameter latchingFlag;
        /// <summary>
        /// Handles the two parameters that manage MIC gain mode enable/disable: the gain range modifier.
        /// </summary>
        GainAdjustmentHandler micGainRangeModifierHandler;
        /// <summary>
        /// Handles the two parameters that manage LINE gain mode enable/disable: the gain range modifier.
        /// </summary>
        GainAdjustmentHandler lineGainRangeModifierHandler;

        /// <summary>
        /// Interface to a individual parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter deviceNameParameter;
        /// <summary>
        /// Interface to a CoS parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter nameParameter;
        #endregion

        #region BaseObject / NameBase implementation
        /// <inheritdoc />
        public override SeverityTraceSource Trace { get { return s_trace; } }
        /// <inheritdoc />
        public override DomainId? OwnershipDomainId => DomainId.PrimaryControl;
        #endregion
    }
}
