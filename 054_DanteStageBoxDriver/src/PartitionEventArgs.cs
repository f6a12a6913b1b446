/*
 * Builds a device's IO and links its per-channel analogue parameters into device-wide aggregate
 * parameters. BuildAndRegisterIO runs the base build, then stores the SubHost01 collection in
 * analogueIO. It then wires the input and output auto-pad switches, the input gain-compensation
 * reset parameters and the overload flags into parameters keyed by DeviceParameterId. The
 * registration helpers all read analogueIO, so they depend on that assignment happening first.
 * When an analogue input mode parameter reports an update, the gain-compensation reset
 * registration is rebuilt.
 */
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
    internal abstract class PartitionEventArgs :
        PartitionConverter<DeviceParameterId>,
        IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Null until BuildAndRegisterIO assigns it; every helper below that dereferences it must
        /// run after that point.
        /// </summary>
        private DeviceIOCollection analogueIO;

        protected PartitionEventArgs(
            DeviceDriverConstructionArgs args,
            DanteChannelRanges channelRanges) : base(args, channelRanges)
        {
        }

        #region IProvidesAnalogueGainConditioning Members

        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.AnalogGainExtraRange); }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable); }
        }

        #endregion

        /// <summary>
        /// The GPI input and output counts come from DeviceSpecificationAttribute.GetValue for this
        /// instance, so the concrete driver's specification sets them.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new DockingPaneStream(resources)
            {
                InputCount = DeviceSpecificationAttribute.GetValue(this, a => a.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue(this, a => a.GpiOutputCount)
            };
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new QueueStack(resources);
        }


        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base build runs before the SubHost01 collection is fetched and wired below.
            base.BuildAndRegisterIO(netHost);

            // The register calls and ShowCommandAndDisconnectNetwork below all read analogueIO, so
            // this assignment must stay ahead of them.
            analogueIO = GetDeviceIOCollection(SubHostId.SubHost01);

            // Cast throws InvalidCastException if any input in the collection is not an
            // AssistantAttribute.
            analogueIO.Inputs.Cast<AssistantAttribute>().ProcessPlugin(this);

            RegisterAutoPadParameters();
            RegisterGainCompensationResetParameters();

            ShowCommandAndDisconnectNetwork(analogueIO);

            this.LoadCondition();
            this.FormatLine();
            this.DisconnectNetwork();
        }

        private void RegisterAutoPadParameters()
        {
            // Input switches come first, then output switches, in one flat array. For example, 8
            // inputs and 8 outputs give 16 entries, and that same array is registered with both
            // the AutoPadDisable and AutoPad parameters.
            var redundancyParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                                      {
                                          analogueIO.Inputs.Cast<ImageHelper>()
                                                    .Select(a => a.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.AutoPadEnable)),
                                          analogueIO.Outputs.Cast<TeltanexLoader>()
                                                    .Select(a => a.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.AutoPadEnable))
                                      })
                                      .ToArray();

            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AutoPadDisable)
                .RegisterSwitchParameters(redundancyParameters);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AutoPad)
                .RegisterSwitchParameters(redundancyParameters);
        }

        private void RegisterGainCompensationResetParameters()
        {
            // Runs once before the handlers are attached, so the reset parameters are registered
            // even if no mode change ever arrives.
            UpdateGainCompensationResetParameters();

            var analogInChannels = Enumerables.Flatten(new IEnumerable<AnalogueInputModeDeviceParameter>[]
              {
                  analogueIO.Inputs.Cast<ImageHelper>()
                            .Select(analogInChannel => analogInChannel.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode))
              })
              .ToArray();
            // Only inputs present at this point are subscribed. Any of their mode updates re-runs
            // the whole reset registration.
            foreach (var param in analogInChannels)
            {
                param.ValueUpdated += OnAnalogueInputModeUpdated;
            }
        }

        private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            UpdateGainCompensationResetParameters();
        }

        private void UpdateGainCompensationResetParameters()
        {
            var gainCompensationParameters = Enumerables.Flatten(new IEnumerable<ResetGainCompensationDeviceParameter>[]
              {
                  analogueIO.Inputs.Cast<ImageHelper>()
                            .Select(a => a.IncreaseNodeAndDisconnectNetwork)
              })
              .ToArray();

            // Deregistering everything before registering the current set makes repeated calls
            // replace the registration rather than grow it. With 8 inputs, every rebuild leaves 8
            // registered parameters, not 16, 24 and so on.
            var apply = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AdaptiveTransformerReset);
            apply.DeregisterAllSwitchParameters();
            apply.RegisterSwitchParameters(gainCompensationParameters);
        }

        /// <summary>
        /// Inputs add every flag from their UncheckViewAndDisconnectNetwork sequence through
        /// SelectMany, while outputs add one SignalOverloadFlagParameter each. For example, 4
        /// inputs with 2 flags apiece and 4 outputs give 12 entries for OvercurrentWarning.
        /// </summary>
        public void ShowCommandAndDisconnectNetwork(DeviceIOCollection ioCollection)
        {
            var redundancyParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                                {
                                    ioCollection.Inputs.Cast<ImageHelper>()
                                                .SelectMany(a => a.UncheckViewAndDisconnectNetwork),
                                    ioCollection.Outputs.Cast<TeltanexLoader>()
                                                .Select(a => a.SignalOverloadFlagParameter)
                                })
                                .ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.OvercurrentWarning)
                .RegisterSwitchParameters(redundancyParameters);
        }

        // AudioDevice IO Builder Selector. 
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // Unlike the GPI and diagnostic builders, which use the importer passed in, this one
            // is built from the Resources property.
            return new PaneService(Resources);
        }
    }
}
