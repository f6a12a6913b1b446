/*
 * Adds stage-box-level parameter wiring on top of the device IO that the base class builds.
 * BuildAndRegisterIO first lets the base build and register IO, then caches the primary sub-host
 * collection. It then links the input and output gate switches, the overload flags and each
 * input's gain compensation reset into aggregate device parameters. The compensation registration
 * is rebuilt whenever any input's mode changes, because each input's active reset parameter
 * depends on its mode. The other overrides supply the builders the base class uses for GPI,
 * diagnostic-event and audio IO.
 */
#region

using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// A class for accessing the parameters of a Dante stage box device.
    /// </summary>
    internal abstract class PluginProvider : PaneLoader<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Set only in BuildAndRegisterIO, and the private helpers read it, so none of them may run
        /// before that assignment.
        /// </summary>
        private DeviceIOCollection primaryDeviceIO;

        protected PluginProvider(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges) :
            base(args, channelRanges)
        {
        }

        /// <summary>
        /// The parameter that controls the operating level.
        /// </summary>
        public IntDeviceParameter OperatingLevel
        {
            get
            {
                return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel);
            }
        }

        /// <summary>
        /// The parameter that controls the auto pad mode of the analogue inputs.
        /// </summary>
        public SwitchDeviceParameter AutoPadEnable
        {
            get
            {
                return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable);
            }
        }


        /// <summary>
        /// Returns a new instance of DeviceIOBuilder for the GPI channels of the device.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            // The GPI input and output counts come from the specification attribute of the
            // concrete driver type, read through this instance.
            return new ToolbarServiceGroupAttribute
                {
                    InputCount = DeviceSpecificationAttribute.GetValue(this, x => x.GpiInputCount),
                    OutputCount = DeviceSpecificationAttribute.GetValue(this, x => x.GpiOutputCount)
                };
        }

        /// <summary>
        /// Returns a new instance of DeviceIOBuilder for the class implementing StageBox diagnostic events.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new GroupEventArgsGroupAttribute();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Must run first, because it builds the IO collections that GetDeviceIOCollection
            // returns on the next line.
            base.BuildAndRegisterIO(netHost);

            primaryDeviceIO = GetDeviceIOCollection(SubHostId.Primary);

            // Casts every primary input to PluginLayout; an input of any other type would throw
            // InvalidCastException once the sequence is enumerated.
            DeploymentAttribute.CloseActivator(primaryDeviceIO.Inputs.Cast<PluginLayout>(), this);

            // These three calls depend on primaryDeviceIO having just been assigned, with its
            // inputs and outputs already built.
            RegisterGateSwitchParameters();
            RegisterInputModeHandlers();
            ProcessVectorAndClearServer(primaryDeviceIO);

            ProcessTreeGroupAttribute.DeployControl(this);
            ProcessTreeGroupAttribute.PublishGroup(this);
            AssistantLayoutGroupAttribute.ClearServer(this);
        }

        private void RegisterGateSwitchParameters()
        {
            // One array holds the input gate switches followed by the output gate switches.
            // ToArray fixes the list, so both aggregate parameters below get the same instances
            // and the inputs are not enumerated twice.
            var switchParameters =
                Enumerables.Flatten(
                    // ReSharper disable PossibleMultipleEnumeration
                    primaryDeviceIO.Inputs.Cast<VectorLoader>().
                                        Select(x => x.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.GateEnable)),
                    primaryDeviceIO.Outputs.Cast<ProcessEventArgs>().
                                        Select(x => x.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.GateEnable)))
                                            .ToArray();

            // ReSharper restore PossibleMultipleEnumeration

            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AnalogueInputGateStates).
                RegisterSwitchParameters(switchParameters);

            // The same array also feeds a logical-OR parameter, so that parameter sees every input
            // and output gate switch.
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnalogueGateInputGateOr).
                RegisterSwitchParameters(switchParameters);
        }

        private void RegisterInputModeHandlers()
        {
            // Called once here so the compensation registration reflects the modes the inputs have
            // at build time, before any mode change fires.
            UpdateGainCompensationParameters();

            // ReSharper disable PossibleMultipleEnumeration
            var modeParameters = Enumerables.Flatten(
                    primaryDeviceIO.Inputs.Cast<VectorLoader>().
                        Select(x => x.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode))
                ).ToArray();

            // ReSharper restore PossibleMultipleEnumeration

            foreach (var analogueInputChannel in modeParameters)
            {
                // A mode change on any single input triggers a full rebuild of the compensation
                // registration for all inputs.
                analogueInputChannel.ValueUpdated += OnInputModeUpdated;
            }
        }

        private void OnInputModeUpdated(object sender, EventArgs e)
        {
            UpdateGainCompensationParameters();
        }

        /// <summary>
        /// Rebuilds from scratch. Each input's FreeQueueAndClearServer picks its Mode0 or Mode1
        /// reset parameter from its current mode, so an input switched away from Mode0 gives up its
        /// Mode0 parameter in the new set.
        /// </summary>
        private void UpdateGainCompensationParameters()
        {
            var compensationParameters = Enumerables.Flatten(
                // ReSharper disable PossibleMultipleEnumeration
                primaryDeviceIO.Inputs.Cast<VectorLoader>().
                    Select(x => x.FreeQueueAndClearServer)
                // ReSharper restore PossibleMultipleEnumeration
                ).ToArray();

            var multiSwitchState = 
                GetDeviceParameter<MultiSwitchStateDeviceParameter>(
                    DeviceParameterId.AnalogueGateInputGateStates);
            // Deregistering first stops parameters chosen for an earlier mode from staying
            // registered next to the new ones, which would otherwise build up over repeated mode
            // changes.
            multiSwitchState.DeregisterAllSwitchParameters();

            var switchParameters = compensationParameters;

            multiSwitchState.RegisterSwitchParameters(switchParameters);
        }

        /// <summary>
        /// Takes the collection as an argument, so it can work on any IO collection, although
        /// BuildAndRegisterIO passes the primary one.
        /// </summary>
        public void ProcessVectorAndClearServer(DeviceIOCollection deviceIO)
        {
            // Through SelectMany each input adds zero or more flags, while each output adds
            // exactly one overload flag. All of them go into one logical-OR parameter.
            var flagParameters =
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                // ReSharper disable PossibleMultipleEnumeration
                    deviceIO.Inputs.Cast<VectorLoader>().
                        SelectMany(x => x.ClearNodeAndClearServer),
                    deviceIO.Outputs.Cast<ProcessEventArgs>().
                        Select(x => x.SignalOverloadFlagParameter))
                            // ReSharper restore PossibleMultipleEnumeration
                            .ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.DigitalGateInputGateOr).RegisterSwitchParameters(flagParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new StreamSiteGroupAttribute();
        }
    }
}
