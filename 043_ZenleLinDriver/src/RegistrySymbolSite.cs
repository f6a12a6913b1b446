/*
 * Factory that pairs the "ZenleLin" classification with ActionTableSymbolSite. The constructor
 * accepts only that classification type, while the base class sees it as a general classification.
 */
using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace ZenleLin.Driver
{
    internal class RegistrySymbolSite : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification _deviceClass;

        internal RegistrySymbolSite(ZenleLinDeviceClassification deviceClass)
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
                return typeof(ActionTableSymbolSite);
            }
        }

        /// <summary>
        /// Keep this in step with DeviceType so the reported type matches the driver that is built.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ActionTableSymbolSite(host, indexOnHost);
        }
    }
}
