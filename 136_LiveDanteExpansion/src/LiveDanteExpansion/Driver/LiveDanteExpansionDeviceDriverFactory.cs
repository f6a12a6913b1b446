/*
 * Supplies the factory for expansion drivers, which reports the classification it was given and
 * the driver type. Its CreateDevice override builds a new LiveDanteExpansionDeviceDriver for a
 * given host and index on that host.
 */
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace LiveDanteExpansion.Driver
{
    /// <summary>
    /// The factory that creates Live Dante Expansion device drivers.
    /// </summary>
    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification classification;

        /// <summary>
        /// The classification is stored as passed, with no null check, and is returned unchanged by
        /// DeviceClassification.
        /// </summary>
        internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification
        {
            get
            {
                return this.classification;
            }
        }

        public override Type DeviceType
        {
            get
            {
                // Names the same type that CreateDevice constructs.
                return typeof(LiveDanteExpansionDeviceDriver);
            }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
        }
    }
}
