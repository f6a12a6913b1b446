/*
 * Pairs the SRC device classification with the ServerInfo driver. DeviceType reports that type,
 * CreateDevice constructs it for a host and index, and the classification passed in is returned
 * unchanged.
 */
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal class XmlFileSettings : DeviceDriverFactory
    {
        /// <summary>
        /// Typed as the base classification so the override can return it, while the constructor
        /// accepts only the SRC subtype.
        /// </summary>
        private readonly DanteDeviceClassification _deviceClassification;

        internal XmlFileSettings(ZenleLinSrcDeviceClassification deviceClassification)
        {
            _deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return _deviceClassification; }
        }

        public override System.Type DeviceType
        {
            get { return typeof(ServerInfo); }
        }

        /// <summary>
        /// Creates the same type that DeviceType reports, passing host and index straight through.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ServerInfo(host, indexOnHost);
        }
    }
}
