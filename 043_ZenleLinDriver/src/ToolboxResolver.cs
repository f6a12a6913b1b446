/*
 * Pairs a ZenleLin device classification with the DatabaseCollection driver. DeviceType reports
 * that type, CreateDevice constructs it for a host and index, and the classification passed in is
 * returned unchanged.
 */
using System;

using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal class ToolboxResolver : DeviceDriverFactory
    {
        /// <summary>
        /// Typed as the base classification so the override can return it directly, while the
        /// constructor accepts only the ZenleLin subtype.
        /// </summary>
        private readonly DanteDeviceClassification _deviceClassification;

        internal ToolboxResolver(ZenleLinDeviceClassification deviceClassification)
        {
            _deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return _deviceClassification; }
        }

        public override Type DeviceType
        {
            get { return typeof(DatabaseCollection); }
        }

        /// <summary>
        /// Creates the same type that DeviceType reports, passing host and index straight through.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new DatabaseCollection(host, indexOnHost);
        }
    }
}
