namespace MadiBridge.Driver
{
    using System;

    using System.ComponentModel.Composition;

    using PRIRORA.MadiBridge;
    using PRIRORA.MadiBridge.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.IODevice;
    
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(DeviceDriverFactory))]
    class DeploymentSetConditionInfo : DeviceDriverFactory
    {
        private readonly MadiBridgeDeviceClassification activeManager;
        private readonly ResourceImporter wrapperSet;

        [ImportingConstructor]
        private DeploymentSetConditionInfo(
            MadiBridgeDeviceClassification activeManager,
            ResourceImporter wrapperSet
            )
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification
        {
            get { return activeManager; }
        }

        public override Type DeviceType
        {
            get { return typeof(ControlHelperConditionInfo); }
        }

        protected override DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
        {
            return new ControlHelperConditionInfo(host, indexOnHost, wrapperSet);
        }
    }
}
