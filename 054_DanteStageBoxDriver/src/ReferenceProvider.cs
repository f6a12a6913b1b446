/*
 * Abstract driver factory that reports the classification it was built with and the generic
 * TDevice as its device type. When asked to create a device, it packs the host, the index on that
 * host and the composition-imported resource importer into one construction-args object. It then
 * hands that object to the subclass's LoadActivity, so subclasses only build the driver.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class ReferenceProvider<TDevice> : DeviceDriverFactory
    {
        /// <summary>
        /// Filled by MEF composition, not by the constructor, so the factory must be composed
        /// before CreateDevice runs, or a null importer goes into the args.
        /// </summary>
        [Import]
        private ResourceImporter containerInstance;

        private readonly DanteDeviceClassification categoryHeader;

        protected abstract PRIRORA.IODevice.DeviceDriverBase LoadActivity(DeviceDriverConstructionArgs args);

        protected ReferenceProvider(DanteDeviceClassification categoryHeader)
        {
            this.categoryHeader = categoryHeader;
        }

        public sealed override DanteDeviceClassification DeviceClassification => categoryHeader;

        public sealed override Type DeviceType => typeof(TDevice);

        protected sealed override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
        {
            return LoadActivity(new DeviceDriverConstructionArgs(host, indexOnHost, containerInstance));
        }
    }
}
