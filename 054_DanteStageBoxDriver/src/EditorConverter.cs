/*
 * An abstract driver base that exposes operating-level and auto-pad parameters, sizes its GPI
 * channels from the device specification attribute, and folds per-channel fault switches into
 * aggregate parameters. BuildAndRegisterIO runs the base build first, then reads the Gpi IO
 * collection. It passes that collection to AddGpiProvider and AddInventory, which register the
 * channel switches with the GpiInputFlags, AnyFailure and AnyFailureLatching parameters.
 */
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
    abstract class EditorConverter : PluginLayout<DeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        protected EditorConverter(DeviceDriverConstructionArgs parentName, DanteChannelRanges lastSyncObject)
            : base(parentName, lastSyncObject)
        {
        }

        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel); }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable); }
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            var devicesBuilder = new ServerProvider(resources);

            // Both counts are read from the DeviceSpecificationAttribute resolved through this
            // instance, so each concrete subclass supplies its own GPI sizes.
            devicesBuilder.InputCount =
                DeviceSpecificationAttribute.GetValue(this, _ => _.GpiInputCount);
            devicesBuilder.OutputCount =
                DeviceSpecificationAttribute.GetValue(this, _ => _.GpiOutputCount);

            return devicesBuilder;
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // The Gpi collection is read only after the base build has run.
            var deviceIOCollection = GetDeviceIOCollection(SubHostId.Gpi);

            QueueEditor.SplitReference(deviceIOCollection.Inputs.Cast<TemplateSettings>(), this);
            AddGpiProvider(deviceIOCollection);
            AddInventory(deviceIOCollection);

            StreamAttribute.ReduceBuilder(this);
            StreamAttribute.ListBookmark(this);
            ResourceSerializer.AllocateTemplate(this);
        }

        private void AddGpiProvider(DeviceIOCollection parentName)
        {
            // Inputs contribute their PhantomPowerOverCurrent switch and outputs their Overload
            // switch, inputs first. For example, 4 inputs and 2 outputs give 6 entries. Cast
            // throws if any channel is not of the expected type.
            var lhsDockControlParameters = new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                parentName.Inputs.Cast<BookmarkScope>().Select(_ => _.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PhantomPowerOverCurrent)),

                parentName.Outputs.Cast<StreamEventArgs>().Select(_ => _.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.Overload))
            }.Flatten().ToArray();

            // The same materialised array goes to both registrations, so both parameters see
            // identical switches in identical order.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GpiInputFlags)
                .RegisterSwitchParameters(lhsDockControlParameters);

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnyFailure)
                .RegisterSwitchParameters(lhsDockControlParameters);
        }

        public void AddInventory(DeviceIOCollection parentName)
        {
            // SelectMany is used because each input may yield several parameters, while each
            // output yields exactly one.
            var lhsDockControlParameters = new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                parentName.Inputs.Cast<BookmarkScope>().SelectMany(_ => _.InsertDockingPaneAndClearCommand),

                parentName.Outputs.Cast<StreamEventArgs>().Select(_ => _.SignalOverloadFlagParameter)
            }.Flatten().ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnyFailureLatching)
                .RegisterSwitchParameters(lhsDockControlParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new ConfigSite(Resources);
        }
    }
}
