/*
 * Abstract driver base that links a stage box's channels to device-level parameters once the base
 * class has built its IO. GPI counts come from the device specification attribute. The IO build
 * runs the base build first, then fetches the remote IO collection, binds each input channel to a
 * mode and a state parameter, and registers input clipping and output source-select switches with
 * two aggregate device parameters.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable InconsistentNaming
    internal abstract class ComponentInvoker : FileTable
    {
        protected ComponentInvoker(DeviceDriverConstructionArgs argList, DanteChannelRanges startMarkers)
            : base(argList, startMarkers)
        {
            // EMPTY
        }

        protected override IODevice.MenuCollectionRegistryTree GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new DeploymentAttribute(resources)
            {
                InputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, e => e.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, e => e.GpiOutputCount)
            };
        }

        protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
        {
            // Runs before the remote collection is fetched, so the bindings below act on the
            // channels present after the base build.
            base.BuildAndRegisterIO(netHost);

            var ioCollection = this.GetDeviceIOCollection(SubHostId.Remote);
            this.LoadPluginAndTestStream(ioCollection);
            this.RegisterChannelSwitches(ioCollection);
            DriveDictionary.TestStream(this);

            ProcessType.JoinAspect(this, DomainId.Remote);
        }

        public void LoadPluginAndTestStream(IODevice.TemplateSerializerRegistryTree list)
        {
            // Both lookups use "as", so a parameter of another type yields null, and that null is
            // passed to every channel.
            var modeDeviceParameter = this.ParametersById[DeviceParameterId.QueueDirective].ListResourceAndTestStream as IntParameter;
            var state = this.ParametersById[DeviceParameterId.GetData].ListResourceAndTestStream as BoolParameter;
            // Cast throws if any element is not a ResourceInfo.
            var channels = list.ProcessNetwork.Cast<ResourceInfo>();

            foreach (var channel in channels)
            {
                channel.JoinMenuItemAndTestStream(modeDeviceParameter);
                channel.DisposeConditionAndTestStream(state);
            }
        }

        private void RegisterChannelSwitches(IODevice.TemplateSerializerRegistryTree list)
        {
            // The input clipping switches and the output source-select switches are combined, and
            // ToArray enumerates them once, so both registrations below receive the same array.
            var parameterCollections = Utils.FileTypeStubLoader.ConnectWindow(new IEnumerable<IODevice.DialogCollectionRegistryTree<bool>>[]
            {
                list.ProcessNetwork.Cast<ResourceInfo>().Select(e => e.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.IsClipping)),
                list.QuoteDisk.Cast<MethodEditor>().Select(e => e.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.SourceSelect))
            }).ToArray();

            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.RouterDirective).RegisterSwitchParameters(parameterCollections);
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.RegisterSender).RegisterSwitchParameters(parameterCollections);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The audio IO builder is created from this driver's Resources.
            return new SymbolHelper(this.Resources);
        }
    }
}
