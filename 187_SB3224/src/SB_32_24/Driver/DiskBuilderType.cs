using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using System.ComponentModel.Composition.Hosting;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Abstract base class for the DeviceDriverFactory instances of this device.
    /// </summary>
    /// <typeparam name="TDevice">The device type that this driver factory produces.</typeparam>
    internal abstract class DiskBuilderType<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        /// <summary>
        /// Filled by MEF composition; it is null until the factory has been composed.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        protected ResourceImporter lastSyncObject;

        protected DiskBuilderType(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;
        public override Type DeviceType => typeof (TDevice);
    }
}
