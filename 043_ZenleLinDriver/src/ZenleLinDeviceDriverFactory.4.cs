/*
 * Creates ZenleLinDeviceDriver instances for the composition-based driver system. MEF builds one
 * shared factory, exported both under its own type and as a DeviceDriverFactory, and injects the
 * classification and resources. Each CreateDevice call returns a new driver that shares those
 * resources.
 */
namespace ZenleLin.Driver
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    [Export]
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        private readonly ResourceImporter resources;

        /// <summary>
        /// MEF can call this private constructor because it is marked ImportingConstructor; the
        /// classification is imported as ZenleLinDeviceClassification but stored as its base type.
        /// </summary>
        [ImportingConstructor]
        private ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification, ResourceImporter resources)
        {
            this.classification = classification;
            this.resources = resources;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return this.classification;
            }
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(ZenleLinDeviceDriver);
            }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost, this.resources);
        }
    }
}
