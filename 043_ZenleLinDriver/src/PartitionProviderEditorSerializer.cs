/*
 * Factory for the "ZenleLin" classification that creates PageProviderEditorSerializer drivers. It
 * mirrors ConnectionCollectionEditorSerializer except for the classification type and the driver
 * class.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace ZenleLin.Driver
{
    internal class PartitionProviderEditorSerializer : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        internal PartitionProviderEditorSerializer(ZenleLinDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return this.classification; }
        }

        public override Type DeviceType
        {
            get { return typeof(PageProviderEditorSerializer); }
        }

        /// <summary>
        /// This must construct the same class that DeviceType reports.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new PageProviderEditorSerializer(host, indexOnHost);
        }
    }
}
