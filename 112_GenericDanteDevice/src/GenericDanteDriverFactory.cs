namespace GenericDanteDevice
{
    using System;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// A factory for a <see cref="GenericDanteDriver"/>.
    /// </summary>
    internal class GenericDanteDriverFactory : DeviceDriverFactory
    {
        /// <summary>
        /// Held as the base type so the overridden property can return it unchanged.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericDanteDriverFactory"/> class.
        /// </summary>
        /// <param name="classification">A <see cref="DanteDeviceClassification"/> instance for the device.</param>
        internal GenericDanteDriverFactory(GenericDanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        /// <inheritdoc/>
        public override DanteDeviceClassification DeviceClassification => this.classification;

        /// <inheritdoc/>
        public override Type DeviceType => typeof(GenericDanteDriver);

        /// <inheritdoc />
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) =>
        new GenericDanteDriver(host, indexOnHost);
    }
}
