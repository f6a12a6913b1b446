/*
 * Factory that pairs the "ZenleLin SRC" classification with ResourceDesignerSymbolSite. The
 * constructor accepts only the SRC classification type, while the base class sees it as a general
 * classification.
 */
using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal class DriveStackSymbolSite : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification _deviceClass;

        internal DriveStackSymbolSite(ZenleLinSrcDeviceClassification deviceClass)
        {
            _deviceClass = deviceClass;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return _deviceClass;
            }
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(ResourceDesignerSymbolSite);
            }
        }

        /// <summary>
        /// DeviceType must stay the same type that is constructed here, so that the reported type
        /// and the built driver agree.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ResourceDesignerSymbolSite(host, indexOnHost);
        }
    }
}
