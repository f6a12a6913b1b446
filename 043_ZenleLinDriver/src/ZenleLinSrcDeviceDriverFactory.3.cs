/*
 * Creates ZenleLinSrcDeviceDriver instances in the same way the ZenleLin factory creates its
 * driver. MEF makes one shared factory, exported under its own type and as a DeviceDriverFactory,
 * and injects the SRC classification and the resources that every created driver shares.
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
    internal class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        private readonly ResourceImporter resources;

        [ImportingConstructor]
        private ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification classification, ResourceImporter resources)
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

        /// <summary>
        /// Names the same type that CreateDevice constructs.
        /// </summary>
        public override Type DeviceType
        {
            get
            {
                return typeof(ZenleLinSrcDeviceDriver);
            }
        }

        /// <summary>
        /// Each call builds a new driver for the given host and index, passing the factory's single
        /// resources object.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinSrcDeviceDriver(host, indexOnHost, this.resources);
        }
    }
}
