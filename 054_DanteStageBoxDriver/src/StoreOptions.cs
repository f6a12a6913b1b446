/*
 * Base for driver factories that report a fixed classification and the device type T0.
 * CreateDevice bundles the host, the device's index on the host and an MEF-imported
 * ResourceImporter into construction arguments, then hands them to the subclass's SearchDevice.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Construction = PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class StoreOptions<T0> : DeviceDriverFactory
    {
        /// <summary>
        /// Set by MEF composition; before imports are satisfied the field is null and is passed on
        /// as such.
        /// </summary>
        [Import]
        private ResourceImporter resourceImporter;
        readonly DanteDeviceClassification classification;

        protected StoreOptions(DanteDeviceClassification classification) => this.classification = classification;

        public sealed override DanteDeviceClassification DeviceClassification => classification;

        public sealed override Type DeviceType => typeof(T0);

        protected sealed override DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
        {
            return SearchDevice(new Construction.DeviceDriverConstructionArgs(host, indexOnHost, resourceImporter));
        }

        protected abstract DeviceDriverBase SearchDevice(Construction.DeviceDriverConstructionArgs constructionArgs);
    }
}
