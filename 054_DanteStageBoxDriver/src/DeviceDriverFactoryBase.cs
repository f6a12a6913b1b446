/*
 * Base for device driver factories that pins the classification given at construction and reports
 * the generic type argument as the device type. A creation request from a host and index is
 * wrapped in DeviceDriverConstructionArgs and handed to the subclass's CreateDeviceDriver, so a
 * subclass supplies only that step and the classification.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DeviceDriverFactoryBase<TDevice> : DeviceDriverFactory
    {
        private readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification;

        protected abstract PRIRORA.IODevice.DeviceDriverBase CreateDeviceDriver(DeviceDriverConstructionArgs constructionArgs);

        protected DeviceDriverFactoryBase(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public sealed override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification => classification;
        public sealed override System.Type DeviceType => typeof(TDevice);

        /// <summary>
        /// Sealed, so every subclass receives host and index through the same args object rather
        /// than overriding creation directly.
        /// </summary>
        protected sealed override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost) => CreateDeviceDriver
        (
            new DeviceDriverConstructionArgs(host, indexOnHost)
        );
    }
}
