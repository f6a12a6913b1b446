using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This class encapsulates a group of device parameters and behaviours that control and monitor the SB SuperMAD’s eight analogue mic line 
    /// input channels.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable,
        ISnapshottable<AnalogueInputParameterId>, ISnapshottable
    {
        /// <summary>
        /// One trace source is shared by every analogue input channel.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");
        #region Component creation
      
        /// <summary>
        /// Creates the analogue input driver <see cref="Island"/> objects.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the ADI component belongs to.</param>
        /// <param name="baseIndex">The zero-based  index of the first ADI object to open.</param>
        /// <param name="count">The number of ADI driver objects to create. </param>
        /// <returns>An array containing the driver objects.</returns>
        public static AnalogueInputChannelDriver[] Open(Slot slot, ushort baseIndex, ushort count)
        {
            // A null slot would otherwise surface only later, inside the domains builder, once per
            // channel.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range takes an int start and count, so the ushort arguments widen without
            // loss; a count of zero yields an empty array and passes both asserts.
            AnalogueInputChannelDriver[] returnValue = Enumerable.Range(baseIndex, count).Select(index =>
                                                    new AnalogueInputChannelDriver(slot, index)).ToArray();

            // Each constructor call either returns an object or throws, so these checks only guard
            // against the projection being changed to skip or filter entries.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, driver => driver != null), "One or more result entries are null.");

            // The array holds one driver per index from baseIndex to baseIndex + count - 1, in
            // that order; for example baseIndex 8 and count 4 gives channels 8, 9, 10 and 11.
            return returnValue;
        }
        #endregion

        #region Private (hardware facing) parameters
        /// <summary>
        /// Creates an <see cref="AnalogueInputChannelDriver"/> object.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the ADI block belongs to.</param>
        /// <param name="index">The zero-based index of the ADI block.</param>
        AnalogueInputChannelDriver(Slot slot, int index)
            : base(new AudioChannelDomainsBuilder(slot, index, 1, IoStyle.Input))
        {
        }
        #endregion

        /// <summary>
        /// Gets the ownership context of the local ownership enforcer, if there is one.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return localOwnershipEnforcer?.OwnershipContext; } }

        /// <summary>
        /// Parameter names are built from this prefix, so changing it renames every parameter this
        /// driver exposes and breaks any stored reference to the old names.
        /// </summary>
        protected override string ParameterNamePrefix { get { return "SB_32_24.AnalogueInput."; } }
        /// <summary>
        /// Gets the <see cref="IDeviceParameterController"/> associated with the <see cref="BaseObject"/>.
        /// </summary>
        /// <remarks>
        /// This method is provided so Action classes can test for  <see cref="BaseObject"/> type, check the Actions's 
        /// compatibility with the associated object and create the correct kind of device parameter for the Action. 
        /// </remarks>
        /// <returns>An appropriate controller for the object.</returns>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return deviceParametersBuilder; }

        #region ISnapshottable implementation

        /// <summary>
        /// Gets the parameters that take part in snapshots.
        /// </summary>
        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters { get { return parameters; } }

        ///<inheritdoc cref="TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot{TId}" />
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot(); }

        ///<inheritdoc cref="TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot{TId}" />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }
        #endregion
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
        /// Gets the <see cref="DeviceParameter"/> for the gain setting of the LINE ADI inputs. 
        /// </summary>
        /// <remarks>
        /// The drivers provided for the SB_32 and SB_32_24 have a different gain ranges for LINE input than MIC inputs.
        /// This control sets the gain in LINE mode, but manages the LINE and MIC gains independently. 
        /// Controllers that need to know about the maximum permissible gain should query the device parameter that controls gain.
        /// </remarks>
        internal GainDeviceParameter LineGainParameter { get; private set; }

        /// <summary>
        /// Gets the CG set that controls gain compensation for analogue input gain.
        /// </summary>
        CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }
        /// <summary>
        /// Gets the <see cref="ResetGainCompensationDeviceParameter"/> that can be used to make the control surface re-set the 
        /// compensation level to zero for this analogue input's compensated gain parameter.
        /// </summary>
        public ResetGainCompensationDeviceParameter GainCompensationPointResetParameter
        {
            get
            {
                // The reset handed out follows the mode at the moment of the call, so a caller
                // that caches it keeps the old mode's reset after a MIC/LINE switch; read the
                // property again after any mode change.
                ResetGainCompensationDeviceParameter reset =
                    (AnalogueInputMode)((DeviceParameter)analogueInputMode).Value == AnalogueInputMode.Mic
                        ? micGainCompensationPointReset : lineGainCompensationPointReset;
                // Both resets must be assigned before this getter is used, whichever mode the
                // input is in.
                PriroraAssert.Assert(reset != null);
                return reset;
            }
        }
        /// <summary>
        /// Configures the input gain range according to the contents of the specified <see cref="IntDeviceParameter"/>.
        /// </summary>
        /// <param name="shiftUp">An <see cref="IntDeviceParameter"/> that holds the gain-range shift-up parameters.</param>
        public void ConfigureGainRangeModifiers(IntDeviceParameter shiftUp)
        {
            // The same shift-up parameter is applied to both handlers, so LINE and MIC ranges
            // always move together; the first argument is passed as null to both.
            PriroraAssert.Assert(shiftUp != null);
            lineGainRangeModifierHandler.ConfigureDeviceGainRangeModifiers(null, shiftUp);
            micGainRangeModifierHandler.ConfigureDeviceGainRangeModifiers(null, shiftUp);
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
        /// Gets the interface to a CoS parameter that identifies whether the analogue input is in LINE or MIC mode.
        /// </summary>
        AnalogueInputModeDeviceParameter analogueInputMode;
        /// <summary>
        /// Gets the interface to a CoS parameter that can be used by controllers to check an analogue input's enabled mode.
        /// </summary>
        SignalOverloadFlagDeviceParameter signalOverloadFlag;
        /// <summary>
        /// Gets the interface to a CoS parameter that can be used by controllers to check whether a mic input has the gain pad enabled.
        /// </summary>
        LatchingFlagDeviceParameter latchingFlag;
        /// <summary>
        /// A <see cref="ResetGainCompensationDeviceParameter"/> that can be used to re-set the MIC gain compensation back to 0.
        /// </summary>
        ResetGainCompensationDeviceParameter micGainCompensationPointReset;
        /// <summary>
        /// A <see cref="ResetGainCompensationDeviceParameter"/> that can be used to re-set the LINE gain compensation back to 0.
        /// </summary>
        ResetGainCompensationDeviceParameter lineGainCompensationPointReset;
        /// <summary>
        /// Handles the two parameters that manage LINE gain mode enable/disable: the gain range modifier and the HPF.
        /// </summary>
        GainAdjustmentHandler lineGainRangeModifierHandler;
        /// <summary>
        /// Handles the two parameters that manage MIC gain mode enable/disable: the gain range modifier and the HPF.
        /// </summary>
        MicModeAutoReadOnlyHandler micAutoReadOnlyHandler;
        /// <summary>
        /// Handles the two parameters that manage MIC gain mode enable/disable: the gain range modifier and the HPF.
        /// </summary>
        GainAdjustmentHandler micGainRangeModifierHandler;
        /// <summary>
        /// Enforces minimum ownership levels for all tempest parameters that the 'blacklist is aware of'.
        /// </summary>
        LocalOwnershipEnforcer localOwnershipEnforcer;
        /// <summary>
        /// Container for all of the parameters in this component that implement <see cref="EnumeratedIqParameter"/>.
        /// </summary>
        EnumeratedParametersCollection<AnalogueInputParameterId> parameters;

        /// <summary>
        /// Interface to a individual parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter deviceNameParameter;
        /// <summary>
        /// Interface to a CoS parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter nameParameter;
        #endregion

        #region ITransmittedChannel

        /// <inheritdoc /> 
        public BoolDeviceParameter<bool> MasterControlParameter { get { return masterControl; } }
        #endregion

        /// <inheritdoc />
        public EnumDeviceParameter<AnalogueInputMode> AnalogueInputModeParameter { get { return analogueInputMode; } }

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

        #region BaseObject / NameBase implementation

        ///<inheritdoc />
        public override SeverityTraceSource Trace { get { return s_trace; } }

        /// <summary>
        /// Ownership checks for this channel are made against the primary control domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.PrimaryControl;

        #region Private members
        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to dispose managed resources as well as unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The read-only handler and ownership enforcer are disposed only on the
                    // managed path; the finally block makes sure the base class is disposed even
                    // if one of them throws.
                    micAutoReadOnlyHandler.Dispose();
                    localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Base disposal runs last so the handlers above are released while the base object
                // is still intact.
                base.Dispose(disposing);
            }
        }

        #endregion
        #endregion
    }
}
