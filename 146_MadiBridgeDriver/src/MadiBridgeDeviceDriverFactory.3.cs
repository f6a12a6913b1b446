/*
 * Ties a MADI Bridge classification to the MadiBridgeDeviceDriver type and creates a new driver
 * for a given host and index on that host.
 */
using PRIRORA.IODevice;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    /// <summary>
    /// MadiBridgeDeviceDriverFactory
    /// </summary>
    internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly MadiBridgeDeviceClassification deviceClassification;

        /// <summary>
        /// The classification is stored as given and returned by DeviceClassification for as long
        /// as the factory lives.
        /// </summary>
        internal MadiBridgeDeviceDriverFactory( MadiBridgeDeviceClassification deviceClassification )
        {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public override System.Type DeviceType
        {
            get { return typeof( MadiBridgeDeviceDriver ); }
        }

        protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
        {
            // Each call creates a separate driver instance; the factory caches nothing.
            return new MadiBridgeDeviceDriver( host, indexOnHost );
        }
    }
}
