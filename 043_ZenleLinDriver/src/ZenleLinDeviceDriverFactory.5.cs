/*
 * Creates standard ZenleLin drivers: MEF builds one shared instance, passing the classification
 * and resource importer to the importing constructor, and exports it both as a DeviceDriverFactory
 * and under its own type. Every driver from CreateDevice gets the same resource importer, with the
 * host and index the caller supplies.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    [Export(typeof(DeviceDriverFactory))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        readonly DanteDeviceClassification deviceClassification;
        readonly ResourceImporter resources;

        [ImportingConstructor]
        ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification deviceClassification, ResourceImporter resources)
        {
            this.deviceClassification = deviceClassification;
            this.resources = resources;
        }

        /// <summary>
        /// Returns the imported ZenleLin classification through its base type.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public override Type DeviceType
        {
            get { return typeof(ZenleLinDeviceDriver); }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost, resources);
        }
    }
}
