/*
 * Provides generic drivers to the device framework: it reports the classification given to its
 * constructor and the GenericDeviceDriver type, and CreateDevice builds a new driver for each host
 * and index it is given.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace GenericDanteDevice
{
    internal class GenericDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal GenericDeviceDriverFactory(GenericDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification { get { return classification; } }
        public override Type DeviceType { get { return typeof (GenericDeviceDriver); } }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new GenericDeviceDriver(host, indexOnHost);
        }
    }
}
