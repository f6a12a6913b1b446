using System;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     Device factory for the ZenleLin device driver.
    /// </summary>
    [Export]
    [Export(typeof (DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        /// <summary>
        /// Declared as the base classification type, though the constructor only accepts the
        /// ZenleLin-specific one.
        /// </summary>
        private readonly DanteDeviceClassification classification;
        private readonly ResourceImporter resources;

        /// <summary>
        /// MEF calls this private constructor because of the attribute; both arguments come from
        /// composition, and the Shared policy means one factory instance serves every ZenleLin
        /// device.
        /// </summary>
        [ImportingConstructor]
        private ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification, ResourceImporter resources)
        {
            this.classification = classification;
            this.resources = resources;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        /// <summary>
        /// Must name the same class that CreateDevice instantiates, so the reported type matches
        /// the driver actually built.
        /// </summary>
        public override Type DeviceType
        {
            get { return typeof (ZenleLinDeviceDriver); }
        }

        /// <summary>
        /// A new driver is made per call with the shared resource importer; indexOnHost tells apart
        /// several devices on one host.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost, resources);
        }
    }
}
