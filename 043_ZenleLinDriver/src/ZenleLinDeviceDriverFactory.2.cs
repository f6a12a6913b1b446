/*
 * Two factories let the device framework create the two driver kinds: each holds its
 * classification, reports its driver type, and creates a new driver for the given host and index
 * on each CreateDevice call.
 */
using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification _deviceClassification;
        /// <summary>
        /// The parameter type ties this factory to the ZenleLin classification, while the field and
        /// property expose it as the general DanteDeviceClassification.
        /// </summary>
        internal ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification deviceClassification)
        {
            this._deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => _deviceClassification;

        public override Type DeviceType => typeof(ZenleLinDeviceDriver);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost);
        }
    }

    internal class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification _deviceClassification;
        /// <summary>
        /// Takes only the SRC classification, so neither factory can be built with the other's
        /// classification.
        /// </summary>
        internal ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification deviceClassification)
        {
            this._deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => _deviceClassification;

        public override Type DeviceType => typeof(ZenleLinSrcDeviceDriver);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
        {
            return new ZenleLinSrcDeviceDriver(host, indexOnHost);
        }
    }
}
