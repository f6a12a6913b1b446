using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace GenericDanteDevice
{
    /// <summary>Manages creation of the generic device drivers.</summary>
    internal class GenericDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        /// <summary>Constructor.</summary>
        internal GenericDeviceDriverFactory(GenericDeviceClassification classification)
        {
            // The generic classification is held as its base type, which is the type the factory
            // property exposes.
            this.classification = classification;
        }

        /// <summary>Current device classification.</summary>
        public override DanteDeviceClassification DeviceClassification => this.classification;

        /// <summary>Current device type.</summary>
        public override Type DeviceType => typeof(GenericDeviceDriver);

        /// <summary>Creates a generic device driver for the given host.</summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // Each call builds a new driver, and the host and index are passed through unchanged.
            return new GenericDeviceDriver(host, indexOnHost);
        }
    }
}
