/*
 * Creates ZenleLinSrcDeviceDriver instances. The factory reports the classification it was given
 * and ZenleLinSrcDeviceDriver as its device type, and CreateDevice builds a new driver on each
 * call.
 */
namespace PRIRORA.ZenleLin.Driver
{
    using System;
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal class ZenleLinSrcDeviceDriverFactory
        : DeviceDriverFactory
    {
        /// <summary>
        /// Stored as the base classification type, though the constructor only accepts
        /// ZenleLinSrcDeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        internal ZenleLinSrcDeviceDriverFactory(ZenleLinSrcDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => this.classification;

        public override Type DeviceType => typeof(ZenleLinSrcDeviceDriver);

        protected override DeviceDriverBase CreateDevice(
            IHostsDevices host,
            ushort indexOnHost)
        {
            return new ZenleLinSrcDeviceDriver(host, indexOnHost);
        }
    }
}
