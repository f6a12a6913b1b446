/*
 * Base for device driver factories that report a fixed Dante classification and the device type
 * argument T, and build each driver by bundling the host, the index on that host and an imported
 * resource importer into one construction-args object passed to the subclass's CreateDriver.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DeviceDriverFactoryBase<T> : DeviceDriverFactory
    {
        /// <summary>
        /// MEF fills this field during composition, not in the constructor, so it stays null until
        /// the part is composed.
        /// </summary>
        [Import]
        private ResourceImporter resourceImporter;

        private readonly DanteDeviceClassification classification;

        protected abstract DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs args);

        protected DeviceDriverFactoryBase(DanteDeviceClassification classification) => this.classification = classification;

        public sealed override DanteDeviceClassification DeviceClassification => classification;

        public sealed override Type DeviceType => typeof(T);

        /// <summary>
        /// Sealed so every subclass receives the same args.
        /// </summary>
        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) =>
            CreateDriver(new DeviceDriverConstructionArgs(host, indexOnHost, resourceImporter));
    }
}
