using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Ties ZenleLinSrcDeviceClassification to ZenleLinSrcDeviceDriver; DeviceType has to match the
    /// type CreateDevice returns.
    /// </summary>
    internal class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        public override Type DeviceType
        {
            get { return typeof (ZenleLinSrcDeviceDriver); }
        }

        /// <summary>
        /// Each call makes a new driver for the given host and index.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinSrcDeviceDriver(host, indexOnHost);
        }
    }
}
