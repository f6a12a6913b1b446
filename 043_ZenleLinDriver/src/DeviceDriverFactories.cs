/*
 * Two factories each tie a device classification to one concrete ZenleLin driver type. The
 * classification given to the constructor is stored and reported as DeviceClassification,
 * DeviceType reports the driver type, and CreateDevice builds that driver for a host and its index
 * on that host. Each constructor takes its model's specific classification type but stores it as
 * the base DanteDeviceClassification.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace ZenleLin.Driver
{
    #region ZenleLinSrcDeviceDriver
    /// <summary>
    /// Pairs the SRC classification with ZenleLinSrcDeviceDriver. The host and index are passed
    /// through unchanged.
    /// </summary>
    internal class ZenleLinSrcDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;
        public override Type DeviceType => typeof(ZenleLinSrcDeviceDriver);
        /// <summary>
        /// The driver's base constructor asserts that host is not null, so a null host is caught
        /// there rather than in the factory.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinSrcDeviceDriver(host, indexOnHost);
        }
    }
    #endregion

    #region ZenleLinDeviceDriver
    /// <summary>
    /// Pairs the standard classification with ZenleLinDeviceDriver. Each CreateDevice call makes a
    /// new driver.
    /// </summary>
    internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;
        
        internal ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;
        public override Type DeviceType => typeof(ZenleLinDeviceDriver);
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost);
        }
    }
    #endregion
}
