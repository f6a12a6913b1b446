using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Ties ZenleLinDeviceClassification to ZenleLinDeviceDriver; the classification is stored under
    /// its base type.
    /// </summary>
    internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        public override Type DeviceType
        {
            get { return typeof (ZenleLinDeviceDriver); }
        }

        /// <summary>
        /// Each call makes a new driver for the given host and index.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost);
        }
    }
}
