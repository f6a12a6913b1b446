using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Editor;
using PRIRORA.IODevice.Info;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Domains.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.VirtualDevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Dante Stage Box Editor Serializer base class.
    /// </summary>
    internal abstract class ContextFactoryEditorSerializer : OptionsSettingsEditorSerializer<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        private DeviceIOCollection analogueChannels;

        /// <param name="args">Editor args.</param>
        /// <param name="channelRanges">Min-max sample rate / channel counts.</param>
        protected ContextFactoryEditorSerializer(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges) : base(args, channelRanges) { }

        /// <summary>
        /// Gets the global operating level.
        /// </summary>
        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.HeadroomMeterReference); }
        }

        /// <summary>
        /// Gets the Pad hardware enable.
        /// </summary>
        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPad); }
        }

        /// <summary>
        /// Get the clear all attentions multiswitch control.
        /// </summary>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            // This is the same control the overload switches are registered on during
            // BuildAndRegisterIO.
            return GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ClearAllAttentions);
        }

        #region DeviceIOBuilders

        /// <summary>
        /// Gets the GPIO layout builder.
        /// </summary>
        /// <returns>The GPIO layout builder.</returns>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            // GPIO counts come from the device specification attribute of the concrete driver
            // type, not from constants in this class.
            return new StubLayoutEditorSerializer()
            {
                InputCount = DeviceSpecificationAttribute.GetValue(this, cd => cd.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue(this, cd => cd.GpiOutputCount)
            };
        }
        
        /// <summary>
        /// Gets the diagnostic events builder.
        /// </summary>
        /// <returns>The diagnostic events builder.</returns>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new ConfigScopeEditorSerializer();
        }
        #endregion

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // The field must be set before the register calls below, which read it. It stays null
            // until this method runs.
            analogueChannels = GetDeviceIOCollection(SubHostId.AnalogueChannels);

            ClientEditorSerializer.ChangeProcess(analogueChannels.Inputs.Cast<ClientSettingsEditorSerializer>(), this);

            RegisterSignalOverloadParameters();

            RegisterGainCompensationHandlers();

            ShowIconAndReplaceBuilder(analogueChannels);

            DockingPaneCollectionEditorSerializer.UncheckStream(this);

            DockingPaneCollectionEditorSerializer.LoadMenu(this);

            StreamStreamEditorSerializer.ReplaceBuilder(this);
        }

        private void RegisterSignalOverloadParameters()
        {
            // This *must* be called after analogue channels have been constructed, but before hardware modifications (see below)
            var signalOverloadControls = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                {
                    analogueChannels.Inputs.Cast<EditorListEditorSerializer>().Select(cord => cord.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.SignalOverload)),
                    analogueChannels.Outputs.Cast<TeltanexTokenEditorSerializer>().Select(cord => cord.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.SignalOverload))
                })
                .ToArray();

            // The same overload switches feed both the clear-all control and the alert flag, so
            // clearing an overload also drops its contribution to the alert.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ClearAllAttentions)
                .RegisterSwitchParameters(signalOverloadControls);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.FlagAlert)
                .RegisterSwitchParameters(signalOverloadControls);
        }

        /// <summary>
        /// The toggle is filled once here, before the mode handlers are attached, so it is
        /// populated at build time and not only after the first mode change.
        /// </summary>
        private void RegisterGainCompensationHandlers()
        {
            // This *must* be called after analogue channels have been constructed, but before hardware modifications (see below)
            RegisterGainCompensationParameters();

            var gainControls = Enumerables.Flatten(new IEnumerable<AnalogueInputModeDeviceParameter>[]
                {
                    analogueChannels.Inputs.Cast<EditorListEditorSerializer>().Select(cord => cord.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode))
                })
                .ToArray();

            foreach (var gainDevice in gainControls)
                gainDevice.ValueUpdated += OnInputModeUpdated;
        }

        /// <summary>
        /// The sender is ignored: a mode change on any one input rebuilds the toggle registration
        /// for all analogue inputs.
        /// </summary>
        private void OnInputModeUpdated(object sender, EventArgs e)
        {
            RegisterGainCompensationParameters();
        }

        private void RegisterGainCompensationParameters()
        {
            // The reset parameters are read from the inputs on every call, so after a mode change
            // the toggle follows what each input exposes at that moment.
            var gainCompensationControls = Enumerables.Flatten(new IEnumerable<ResetGainCompensationDeviceParameter>[]
                {
                    analogueChannels.Inputs.Cast<EditorListEditorSerializer>().Select(cord => cord.ClearContextAndReplaceBuilder)
                })
                .ToArray();

            // This must be here instead of the OnCreated Method as it's a child parameter but It also is the parent for all analogue channels hence that approach was flawed
            MultiSwitchStateDeviceParameter stageToggle = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ToggleMaster);
            // This runs again on every input mode change, so clearing first makes each call
            // replace the toggle's registered set rather than add to it.
            stageToggle.DeregisterAllSwitchParameters();
            // Array covariance lets this view the reset parameters as switch parameters without
            // copying; storing any other switch type through it would throw.
            BoolDeviceParameter<bool>[] sum = gainCompensationControls;
            stageToggle.RegisterSwitchParameters(sum);
        }

        /// <summary>
        /// Register the logical OR parameter for the analogue input channel level warning flags with the DSP Flag Parameter.
        /// </summary>
        public void ShowIconAndReplaceBuilder(DeviceIOCollection channels)
        {
            // This *must* be called after analogue channels have been constructed, but before hardware modifications (see below).
            var controls = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                    {
                        channels.Inputs.Cast<EditorListEditorSerializer>().SelectMany(cord => cord.ClearEditorAndReplaceBuilder),
                        channels.Outputs.Cast<TeltanexTokenEditorSerializer>().Select(cord => cord.SignalOverloadFlagParameter)
                    })
                    .ToArray();

            // Inputs use SelectMany because each input can contribute several flags, while each
            // output contributes exactly one.
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnalogueFlag)
                .RegisterSwitchParameters(controls);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new OutlineOptionsEditorSerializer();
        }
    }
}
