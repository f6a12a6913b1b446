/*
 * Creates ZenleLinDeviceDriver instances for a host. The factory reports the classification it was
 * constructed with and ZenleLinDeviceDriver as its device type, and CreateDevice builds a new
 * driver on each call.
 */
namespace PRIRORA.ZenleLin.Driver
{
    using System;
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal class ZenleLinDeviceDriverFactory
        : DeviceDriverFactory
    {
        /// <summary>
        /// Held as the base classification type, though the constructor only accepts
        /// ZenleLinDeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        internal ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => this.classification;

        public override Type DeviceType => typeof(ZenleLinDeviceDriver);

        protected override DeviceDriverBase CreateDevice(
            IHostsDevices host,
            ushort indexOnHost)
        {
            return new ZenleLinDeviceDriver(host, indexOnHost);
        }
    }
}
