/*
 * Factory that carries a device classification and creates DiskConverterEditorSerializer drivers
 * for it. DeviceType and CreateDevice name the same class, so the two must change together.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace ZenleLin.Driver
{
    internal class ConnectionCollectionEditorSerializer : DeviceDriverFactory
    {
        /// <summary>
        /// The constructor accepts only a ZenleLinSrcDeviceClassification, but the value is stored
        /// and returned as a DanteDeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        internal ConnectionCollectionEditorSerializer(ZenleLinSrcDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return this.classification; }
        }

        public override Type DeviceType
        {
            get { return typeof(DiskConverterEditorSerializer); }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new DiskConverterEditorSerializer(host, indexOnHost);
        }
    }
}
