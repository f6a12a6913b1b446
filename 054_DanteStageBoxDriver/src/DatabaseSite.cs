/*
 * Base for driver factories that stamp a fixed device classification and report the generic
 * argument T0 as the device type. CreateDevice packs host, index and the MEF-injected resource
 * importer into construction args, then defers building to the subclass's ReplaceControl.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DatabaseSite<T0> : DeviceDriverFactory
    {
        /// <summary>
        /// Set by MEF after construction, so it is still null inside the constructor.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        private readonly DanteDeviceClassification deviceClassification;

        protected abstract PRIRORA.IODevice.DeviceDriverBase ReplaceControl
            (PRIRORA.DanteStageBox.Driver.Construction.DeviceDriverConstructionArgs constructionArgs);

        protected DatabaseSite(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        public sealed override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public sealed override System.Type DeviceType
        {
            get { return typeof(T0); }
        }

        /// <summary>
        /// Sealed so every subclass builds through ReplaceControl with the imported
        /// resourceImporter attached.
        /// </summary>
        protected sealed override PRIRORA.IODevice.DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return ReplaceControl
                (new DeviceDriverConstructionArgs(host, indexOnHost, resourceImporter));
        }
    }
}
