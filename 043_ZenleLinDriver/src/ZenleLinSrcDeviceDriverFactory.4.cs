/*
 * Creates ZenleLin SRC drivers the same way: MEF makes a single shared factory, imports the SRC
 * classification and the resource importer, and exports the factory under DeviceDriverFactory and
 * its own type.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    [Export]
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
    {
        readonly DanteDeviceClassification deviceClassification;
        readonly ResourceImporter resources;

        [ImportingConstructor]
        ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification deviceClassification, ResourceImporter resources)
        {
            this.deviceClassification = deviceClassification;
            this.resources = resources;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        /// <summary>
        /// Names the same type that CreateDevice builds, so the two need to change together.
        /// </summary>
        public override Type DeviceType
        {
            get { return typeof(ZenleLinSrcDeviceDriver); }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // Each call builds a new driver sharing the factory's resource importer.
            return new ZenleLinSrcDeviceDriver(host, indexOnHost, resources);
        }
    }
}
