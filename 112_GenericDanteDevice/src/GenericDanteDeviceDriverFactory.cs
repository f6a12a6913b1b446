/*
 * Creates GenericDanteDeviceDriver instances for a host. It reports the driver type and returns
 * the classification it was given at construction unchanged.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace GenericDanteDevice
{
    internal class GenericDanteDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal GenericDanteDeviceDriverFactory(GenericDanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        public override Type DeviceType
        {
            get { return typeof (GenericDanteDeviceDriver); }
        }

        /// <summary>
        /// Each call builds a new driver for the given host and index, and the driver's constructor
        /// asserts that the host is not null.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new GenericDanteDeviceDriver(host, indexOnHost);
        }
    }
}
