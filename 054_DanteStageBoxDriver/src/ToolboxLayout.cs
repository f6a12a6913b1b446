/*
 * Wires a device's channel-level switch parameters into device-wide status and alert parameters
 * once its IO has been built. BuildAndRegisterIO first lets the base class build the IO, then
 * caches the device sub-host collection and runs each registration step against it. Gain
 * conditioning status and signal overload switches are registered once. The gain rollback set is
 * rebuilt immediately and again whenever any analogue input's mode value is updated. The class
 * also supplies the GPI, diagnostic-event and audio IO builders the base class asks for.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class ToolboxLayout : EmulatorScope<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Stays null until BuildAndRegisterIO assigns it; the private helpers below dereference
        /// it, so they must not run earlier.
        /// </summary>
        private DeviceIOCollection _hostConfigurationRouting;

        protected ToolboxLayout(DeviceDriverConstructionArgs devicearguments, DanteChannelRanges danteRange)
            : base(devicearguments, danteRange)
        {
        }

        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel); }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadState); }
        }

        /// <summary>
        /// Input and output counts are read through DeviceSpecificationAttribute for this instance
        /// rather than being fixed in this class.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new TemplateFactory(resources)
            {
                InputCount = DeviceSpecificationAttribute.GetValue(this, spec => spec.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue(this, spec => spec.GpiOutputCount),
            };
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new ServerScope(resources);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base build must come first, because the device sub-host collection read on the
            // next line comes from the IO it registers.
            base.BuildAndRegisterIO(netHost);
            _hostConfigurationRouting = GetDeviceIOCollection(SubHostId.Device);

            DialogQueue.BuildMemory(_hostConfigurationRouting.Inputs.Cast<EditorHelper>(), this);

            // These steps read _hostConfigurationRouting, so they have to follow its assignment
            // above.
            FormatPluginAndClonePane();
            EnableEditorAndClonePane();
            ReplaceToolboxAndClonePane(_hostConfigurationRouting);
            ConfigInfo.IncreaseAction(this);
            ConfigInfo.CloseStub(this);
            FormResolver.ClonePane(this);
        }

        private void FormatPluginAndClonePane()
        {
            #region AnalogueGainConditionStatusAndClonePane

            // Input and output gain conditioning switches are gathered into one array, which feeds
            // both a multi-state summary and an OR-type alert; for example, one input and one
            // output give two switches to each aggregate.
            var gainConditioningStatusGroup = Enumerables.Flatten<BoolDeviceParameter<bool>>(
                _hostConfigurationRouting.Inputs.Cast<NodeStack>().Select(c => c.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.AnalogueGainConditioningStatus)),
                _hostConfigurationRouting.Outputs.Cast<ViewInfo>().Select(c => c.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.AnalogueGainConditioningStatus)))
                .ToArray();
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AnalogueGainConditioningStatus)
                .RegisterSwitchParameters(gainConditioningStatusGroup);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnalogueGainConditioningAlert)
                .RegisterSwitchParameters(gainConditioningStatusGroup);

            #endregion
        }

        private void EnableEditorAndClonePane()
        {
            // Registering once before subscribing fills the rollback status even if no input mode
            // is ever updated.
            SelectToolboxAndClonePane();

            var inputModes = Enumerables.Flatten(
                _hostConfigurationRouting.Inputs.Cast<NodeStack>().Select(c => c.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode)))
                .ToArray();

            // Any change to any input's mode re-runs the whole registration, because the set of
            // switches an input contributes may depend on its mode.
            foreach (var inputMode in inputModes)
                inputMode.ValueUpdated += LoadConfigAndClonePane;
        }

        private void LoadConfigAndClonePane(object sender, EventArgs e)
        {
            SelectToolboxAndClonePane();
        }

        private void SelectToolboxAndClonePane()
        {
            var analogueGainCompens = Enumerables.Flatten(
                _hostConfigurationRouting.Inputs.Cast<NodeStack>().Select(c => c.EnablePartitionAndClonePane))
                .ToArray();
            var analogueGainRollbackStatus = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AnalogueGainRollbackStatus);
            // Deregistering first lets each repeated call replace the earlier set of switches
            // instead of adding to it.
            analogueGainRollbackStatus.DeregisterAllSwitchParameters();

            BoolDeviceParameter<bool>[] switchParameters = analogueGainCompens;
            analogueGainRollbackStatus.RegisterSwitchParameters(switchParameters);
        }

        /// <summary>
        /// Works on the collection passed in rather than the cached field, so it does not depend on
        /// BuildAndRegisterIO having run.
        /// </summary>
        public void ReplaceToolboxAndClonePane(DeviceIOCollection categoryHeader)
        {
            // SelectMany lets each input contribute several overload flags, while each output adds
            // exactly one; an input with two flags plus one output gives three switches.
            var analogueSignalOverloadStatus = Enumerables.Flatten<BoolDeviceParameter<bool>>(
                categoryHeader.Inputs.Cast<NodeStack>().SelectMany(c => c.CloneOutlineAndClonePane),
                categoryHeader.Outputs.Cast<ViewInfo>().Select(c => c.SignalOverloadFlagParameter))
                .ToArray();
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnalogueSignalOverloadAlert)
                .RegisterSwitchParameters(analogueSignalOverloadStatus);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new PageResolver(Resources);
        }
    }
}
