/*
 * Creates bridge drivers for the single device classification given at construction. DeviceType
 * reports the driver class, and CreateDevice builds a new driver for each host and index.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        /// <summary>
        /// Stored unchanged and returned through DeviceClassification; the constructor does not
        /// check it for null.
        /// </summary>
        private readonly MadiBridgeDeviceClassification classification;

        internal MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification deviceClassification)
        {
            classification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;
        public override Type DeviceType => typeof(MadiBridgeDeviceDriver);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            => new MadiBridgeDeviceDriver(host, indexOnHost);
    }
}
