/*
 * Supplies the factory that builds LiveDanteExpansionDeviceDriver instances. It returns the
 * classification given to its constructor as the base DanteDeviceClassification, and DeviceType
 * names the driver type.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    class LiveDanteExpansionDeviceFactory : DeviceDriverFactory
    {
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create the factory.
        /// </summary>
        internal LiveDanteExpansionDeviceFactory(LiveDanteExpansionDeviceClassification classification)
        {
            deviceClassification = classification;
        }

        /// <summary>
        /// Set once by the constructor and never changed afterwards.
        /// </summary>
        readonly LiveDanteExpansionDeviceClassification deviceClassification;
        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        public override Type DeviceType => typeof(LiveDanteExpansionDeviceDriver);

        /// <summary>
        /// Each call creates a new driver, whose constructor completes its own initialisation.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
        }
    }
}
