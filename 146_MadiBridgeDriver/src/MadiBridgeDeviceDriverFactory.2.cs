/*
 * Lets the framework create MadiBridgeDeviceDriver instances for one classification. It reports
 * the classification passed at construction and the driver type, and CreateDevice builds a new
 * driver for each host and index.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace MadiBridge.Driver
{
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly MadiBridgeDeviceClassification classification;

        internal MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification classification)
        {
            this.classification = classification;
        }

        /// <summary>
        /// Exposed as the base DanteDeviceClassification type.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification => this.classification;
        public override Type DeviceType { get; } = typeof(MadiBridgeDeviceDriver);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new MadiBridgeDeviceDriver(host, indexOnHost);
        }
    }
}
