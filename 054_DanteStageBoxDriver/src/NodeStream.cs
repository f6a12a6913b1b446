/*
 * Provides the shared base for stage-box device drivers, tying each channel's parameters to
 * device-wide aggregate parameters once the IO is built. BuildAndRegisterIO stores the audio
 * channel collection in a field, and every helper that follows reads that field. The helpers
 * register input and output disable switches with two device parameters, clip flags with the GPIO
 * clip parameter and gain-compensation switches with the compensation-enabled parameter. Because
 * each input's compensation parameter depends on its mode, a change to any input's mode rebuilds
 * the whole compensation registration. The GPI and diagnostic builders it supplies are taken from
 * the device specification and the resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Construction.Configuration;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ValueTypes;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class NodeStream : PluginScope<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Stays null until BuildAndRegisterIO runs. Every private helper below dereferences it, so
        /// none of them may run earlier.
        /// </summary>
        private DeviceIOCollection audioChannels;

        protected NodeStream(
            DeviceDriverConstructionArgs args,
            DanteChannelRanges channelRanges)
            : base(args, channelRanges)
        {}

        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel); }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable); }
        }

        /// <summary>
        /// Input and output GPI counts are read from the device specification attribute of the
        /// concrete driver instance.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new DomainSerializer(resources)
            {
                InputCount =
                    DeviceSpecificationAttribute.GetValue(this, specification => specification.GpiInputCount),
                OutputCount =
                    DeviceSpecificationAttribute.GetValue(this, specification => specification.GpiOutputCount),
            };
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new VectorTree(resources);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // Must be assigned before the calls below, which all enumerate it.
            audioChannels = GetDeviceIOCollection(SubHostId.Audio);

            // Cast is applied lazily, so an input that does not implement StoreSet throws only
            // when the sequence is enumerated.
            QueueHelper.ProcessIcon(audioChannels.Inputs.Cast<StoreSet>(), this);
            RegisterDisableParameters();
            SubscribeToInputModeChanges();
            BatchBuildPartitionAndJoinDirectory(audioChannels);

            PluginInfo.CopyResource<NodeStream>(this);
            PluginInfo.CheckPath<NodeStream>(this);
            ReferenceType.JoinDirectory<NodeStream>(this);
        }

        private void RegisterDisableParameters()
        {
            // Inputs come first, cast to MemoryStream, then outputs, cast to ControlFactory. With
            // 8 inputs and 8 outputs, for example, the array holds 16 switches.
            BoolDeviceParameter<bool>[] disableParameters = Enumerables.Flatten(
                    new IEnumerable<BoolDeviceParameter<bool>>[]
                    {
                        from input in audioChannels.Inputs.Cast<MemoryStream>()
                        select input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Disable),
                        from output in audioChannels.Outputs.Cast<ControlFactory>()
                        select output.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.Disable)
                    })
                .ToArray();

            // The same array is registered with both the mic-input multi-switch state and the GPIO
            // logical-OR parameter, so each sees every channel's disable switch.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.MicInputDisable)
                .RegisterSwitchParameters(disableParameters);
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.GpioDisable)
                .RegisterSwitchParameters(disableParameters);
        }

        private void SubscribeToInputModeChanges()
        {
            // Registered once before subscribing, so the aggregate is populated even if no mode
            // ever changes.
            RegisterGainCompensationParameters();

            IEnumerable<AnalogueInputModeDeviceParameter> modeParameters =
                from input in audioChannels.Inputs.Cast<MemoryStream>()
                select input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.ModeDpId);

            // ToArray takes the inputs once at subscription time; inputs added later would not be
            // subscribed.
            foreach (AnalogueInputModeDeviceParameter modeParameter in
                Enumerables.Flatten(new[] { modeParameters }).ToArray())
            {
                // A mode change on any single input triggers a rebuild for all inputs.
                modeParameter.ValueUpdated += OnInputModeUpdated;
            }
        }

        private void OnInputModeUpdated(object sender, EventArgs e)
        {
            RegisterGainCompensationParameters();
        }

        /// <summary>
        /// Deregistering first removes the compensation parameters of each input's previous mode.
        /// For example, if channel 3 moves from Mic to Line, its mic parameter is dropped and its
        /// line parameter registered; without the deregistration the stale mic parameter would stay
        /// registered.
        /// </summary>
        private void RegisterGainCompensationParameters()
        {
            ResetGainCompensationDeviceParameter[] compensationParameters =
                Enumerables.Flatten(
                        new[]
                        {
                            from input in audioChannels.Inputs.Cast<MemoryStream>()
                            select input.RegisterAssemblyAndJoinDirectory
                        })
                    .ToArray();

            MultiSwitchStateDeviceParameter compensationEnabled =
                GetDeviceParameter<MultiSwitchStateDeviceParameter>(
                    DeviceParameterId.MicInputGainCompensationInEnabled);
            compensationEnabled.DeregisterAllSwitchParameters();
            compensationEnabled.RegisterSwitchParameters(compensationParameters);
        }

        public void BatchBuildPartitionAndJoinDirectory(DeviceIOCollection channels)
        {
            // Each input can contribute several flags through SelectMany, while each output
            // contributes its single overload flag. All of them feed one logical-OR clip
            // parameter.
            BoolDeviceParameter<bool>[] clipParameters = Enumerables.Flatten(
                    new IEnumerable<BoolDeviceParameter<bool>>[]
                    {
                        channels.Inputs.Cast<MemoryStream>()
                            .SelectMany(input => input.GenerateResourceAndJoinDirectory),
                        from output in channels.Outputs.Cast<ControlFactory>()
                        select output.SignalOverloadFlagParameter
                    })
                .ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.GpioClip)
                .RegisterSwitchParameters(clipParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The audio builder is created from this driver's Resources.
            return new ActivatorStream(Resources);
        }
    }
}
