using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base class for an analogue stage box device driver.
    /// </summary>
    internal abstract class AnalogueStageBoxDriverBase : StageBoxDeviceDriver<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        #region Class and Instance Data

        /// <summary>
        /// The container for the audio device IO group.
        /// </summary>
        DeviceIOCollection audioIO = null;

        #endregion // ~ Class and Instance Data

        #region Construction and Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="constructionArgs"> Construction arguments of the device </param>
        /// <param name="channelRanges"> Channel count ranges for the device. </param>
        protected AnalogueStageBoxDriverBase(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs, channelRanges)
        {
        }

        #endregion // ~ Construction and Destruction

        #region Public Properties and Indexors

        /// <summary>
        /// Device parameter to get or set the device operating level.
        /// </summary>
        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel); }
        }

        /// <summary>
        /// Device parameter to get or set the device auto pad behaviour.
        /// </summary>
        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable); }
        }

        #endregion // ~ Public Properties and Indexors

        #region Protected Methods

        /// <summary>
        /// Construct the device IO builder for the GPI channels of this device
        /// </summary>
        /// <returns> Device IO builder containing GPI channel definitions for this device </returns>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            var returnValue = new GpiChannelsBuilder
                                {
                                    InputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, a => a.GpiInputCount),
                                    OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, a => a.GpiOutputCount)
                                };

            return returnValue;
        }

        /// <summary>
        /// Construct a device IO builder object for the diagnostic events.
        /// </summary>
        /// <returns> Device IO builder containing the diagnostic event context for this device </returns>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            var returnValue = new DiagnosticEventsBuilder();
            return returnValue;
        }

        /// <summary>
        /// Called to build and register device IO objects within the current net host
        /// </summary>
        /// <param name="netHost"> NetHost supporting this device </param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // Audio IO is only available after the base class has built and registered its IO, so
            // this must follow the base call.
            audioIO = GetDeviceIOCollection(SubHostId.Audio);

            // Register the associated device parameters to be handled by this device driver:
            AnalogueInputRegistry.RegisterTreeNode(audioIO.Inputs.Cast<IAnalogueInputChannel>(), this);

            // Route switches, reset presets and overload flags all cast the audio inputs to
            // CompensatedInputChannelDriver, so this driver assumes every input channel is of that
            // type.
            RegisterRouteSwitches();

            RegisterInputModeHandlers();

            RegisterSignalOverloadFlags(audioIO);

            // Gain conditioning, gain ranges and the driver itself are registered only after all
            // device-wide parameters have their channel links.
            this.RegisterGainConditioning();
            this.RegisterGainRanges();
            this.RegisterDriver();
        }

        /// <summary>
        /// Registers the route switches of all channels with the device route parameters.
        /// </summary>
        private void RegisterRouteSwitches()
        {
            // Registering RouteToDantePrimary parameters of analogue inputs and outputs:
            var routeSwitches =
                Enumerables.Flatten(
                    new IEnumerable<BoolDeviceParameter<bool>>[]
                        {
                            audioIO.Inputs.Cast<CompensatedInputChannelDriver>().Select(
                                input => input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.RouteToDantePrimary)),
                            audioIO.Outputs.Cast<AnalogueOutputChannelDriver>().Select(
                                output => output.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.RouteToDantePrimary))
                        }).ToArray();

            // The same array of route switches feeds both the per-switch state parameter and the
            // logical-or enable parameter, so both always track the same set of inputs and
            // outputs.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.RouteToDantePrimaryState).
                RegisterSwitchParameters(routeSwitches);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.RouteToDantePrimaryEnable).
                RegisterSwitchParameters(routeSwitches);
        }

        /// <summary>
        /// Registers the reset gain compensation parameters and follows input mode changes.
        /// </summary>
        private void RegisterInputModeHandlers()
        {
            // Presets are registered once up front, then rebuilt on each mode change, because each
            // channel's reset parameter depends on its current input mode.
            RebuildResetGainCompensation();

            foreach (var modeParameter in
                         Enumerables.Flatten(
                             new IEnumerable<AnalogueInputModeDeviceParameter>[]
                                 {
                                     audioIO.Inputs.Cast<CompensatedInputChannelDriver>().Select(
                                         input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode))
                                 }).ToArray())
            {
                // The handlers are attached for the lifetime of the driver and are never detached
                // in the code shown here.
                modeParameter.ValueUpdated += OnInputModeUpdated;
            }
        }

        /// <summary>
        /// Called when the mode of an input changes, calls RebuildResetGainCompensation
        /// </summary>
        /// <param name="sender"> Object signalling event </param>
        /// <param name="e"> Event arguments </param>
        private void OnInputModeUpdated(object sender, EventArgs e)
        {
            RebuildResetGainCompensation();
        }

        /// <summary>
        /// Registers the reset gain compensation parameters of the current input modes with the device reset parameter.
        /// </summary>
        private void RebuildResetGainCompensation()
        {
            var resetParameters =
                Enumerables.Flatten(
                    new IEnumerable<ResetGainCompensationDeviceParameter>[]
                        {
                            audioIO.Inputs.Cast<CompensatedInputChannelDriver>().Select(input => input.ResetGainCompensation)
                        }).ToArray();

            var multiSwitchStateDeviceParameter =
                GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ResetGainCompensation);

            // Clearing the registrations first keeps the device parameter from holding both the
            // low and high presets of a channel after a mode switch.
            multiSwitchStateDeviceParameter.DeregisterAllSwitchParameters();

            // assign all parameters to respective multi-switchState.
            multiSwitchStateDeviceParameter.RegisterSwitchParameters(resetParameters);
        }

        /// <summary>
        /// Registers the signal overload flags of all channels with the device overload parameter.
        /// </summary>
        /// <param name="audioCollection"> DeviceIoCollection for Audio device IO type </param>
        public void RegisterSignalOverloadFlags(DeviceIOCollection audioCollection)
        {
            // An input can contribute several overload flags but an output contributes one; all
            // are or-ed into the single device overload parameter.
            var overloadFlags =
                Enumerables.Flatten(
                    new IEnumerable<BoolDeviceParameter<bool>>[]
                        {
                            audioCollection.Inputs.Cast<CompensatedInputChannelDriver>().SelectMany(
                                input => input.SignalOverloadFlagParameters),
                            audioCollection.Outputs.Cast<AnalogueOutputChannelDriver>().Select(
                                output => output.SignalOverloadFlagParameter)
                        }).ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.SignalOverload).
                RegisterSwitchParameters(overloadFlags);
        }

        /// <summary>
        /// Build an AudioDeviceIOBuilder corresponding to configuration for an analogue device
        /// </summary>
        /// <returns> A DeviceIOBuilder containing type information for ChannelDriver configuration </returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            var returnValue = new AnalogueDeviceIOBuilder();
            return returnValue;
        }

        #endregion //~ Protected Methods
    }
}
