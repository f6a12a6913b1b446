/*
 * Abstract driver base that, after the base IO registration, gathers per-channel parameters from
 * the audio sub-host and registers them with device-level aggregate parameters for signal present,
 * overload and gain conditioning. BuildAndRegisterIO stores the audio IO collection in a field,
 * and the private helpers read that field, so they must run after it is assigned.
 * Gain-conditioning registration is rebuilt each time any input's mode parameter reports an
 * update.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class PathServiceMethodTree : TeltanexDesignerMethodTree<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Null until BuildAndRegisterIO assigns it. The private helpers and the input-mode handler
        /// dereference it without a check.
        /// </summary>
        private DeviceIOCollection audioDeviceIO;

        protected PathServiceMethodTree(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges) : base(constructionArgs, channelRanges)
        {
        }

        public IntDeviceParameter OperatingLevel => GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel);

        public SwitchDeviceParameter AutoPadEnable => GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable);

        /// <summary>
        /// The GPI input and output counts come from the device specification attribute resolved
        /// for this instance, not from fixed values.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder() => new DomainTypeMethodTree
        {
            InputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiInputCount),
            OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiOutputCount)
        };

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() => new ClientLayoutMethodTree();

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // Assigned only after the base call, and before every helper below, since those
            // helpers read this field.
            this.audioDeviceIO = GetDeviceIOCollection(SubHostId.AudioDevice);
            QueueInvokerMethodTree.PublishLine(audioDeviceIO.Inputs.Cast<BitmapListMethodTree>(), this);
            RegisterSignalPresentParameters();
            SubscribeInputModeUpdates();
            ResolveDirectoryAndPublishLine(audioDeviceIO);
            PageSetMethodTree.CheckDatabase(this);
            PageSetMethodTree.SelectDockingPane(this);
            TemplateCollectionMethodTree.PublishLine(this);
        }

        private void RegisterSignalPresentParameters()
        {
            // Input and output signal-present switches are combined into one array. For example, 2
            // inputs and 2 outputs give 4 switches, and both aggregate parameters below receive
            // the same 4.
            BoolDeviceParameter<bool>[] signalPresentParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                audioDeviceIO.Inputs.Cast<SolutionConverterMethodTree>().Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.SignalPresent)),
                audioDeviceIO.Outputs.Cast<ConditionSerializerMethodTree>().Select(output => output.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.SignalPresent))
            }).ToArray();
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.SignalPresentFlag).RegisterSwitchParameters(signalPresentParameters);
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.SignalPresentOrFlag).RegisterSwitchParameters(signalPresentParameters);
        }

        private void SubscribeInputModeUpdates()
        {
            RegisterGainConditioningParameters();
            // Gain conditioning is registered once up front, so the aggregate is filled before any
            // mode update arrives. After that, each input gets its own handler subscription.
            foreach (AnalogueInputModeDeviceParameter inputMode in Enumerables.Flatten(new IEnumerable<AnalogueInputModeDeviceParameter>[]
            {
                audioDeviceIO.Inputs.Cast<SolutionConverterMethodTree>()
                    .Select(input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode))
            }).ToArray())
            {
                inputMode.ValueUpdated += OnInputModeUpdated;
            }
        }

        /// <summary>
        /// Every input's mode change rebuilds the whole registration, not just the entry for the
        /// input that changed.
        /// </summary>
        private void OnInputModeUpdated(object sender, System.EventArgs e) => RegisterGainConditioningParameters();

        private void RegisterGainConditioningParameters()
        {
            ResetGainCompensationDeviceParameter[] gainCompensationParameters = Enumerables.Flatten(new IEnumerable<ResetGainCompensationDeviceParameter>[]
            {
                audioDeviceIO.Inputs.Cast<SolutionConverterMethodTree>().Select(input => input.ExtractGroupAndPublishLine)
            }).ToArray();
            MultiSwitchStateDeviceParameter gainConditioningActive = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GainConditioningActive);
            // Clearing first means each rebuild starts from an empty set rather than adding to the
            // previous one.
            gainConditioningActive.DeregisterAllSwitchParameters();
            // This assignment relies on array covariance, so each element must stay a subtype of
            // BoolDeviceParameter<bool>.
            BoolDeviceParameter<bool>[] parameters = gainCompensationParameters;
            gainConditioningActive.RegisterSwitchParameters(parameters);
        }

        public void ResolveDirectoryAndPublishLine(DeviceIOCollection ioCollection)
        {
            // Each input can contribute several overload parameters through SelectMany, while each
            // output contributes one. For example, 2 inputs with 2 each plus 2 outputs gives 6.
            // Unlike the other helpers, this one works on the collection passed in rather than the
            // field.
            BoolDeviceParameter<bool>[] overloadParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                ioCollection.Inputs.Cast<SolutionConverterMethodTree>().SelectMany(input => input.CloseStubAndPublishLine),
                ioCollection.Outputs.Cast<ConditionSerializerMethodTree>().Select(output => output.SignalOverloadFlagParameter)
            }).ToArray();
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.OverloadFlag).RegisterSwitchParameters(overloadParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => new OptionsStreamMethodTree();
    }
}
