/*
 * A factory that ties a fixed classification to LiveDanteExpansionDeviceDriver and builds a new
 * driver for each host and index passed to CreateDevice. The classification is set in the
 * constructor and returned through its base type DanteDeviceClassification.
 */
using System;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.IODevice;
using PRIRORA.Severity;

namespace LiveDanteExpansion.Driver
{
    class LiveDanteExpansionDeviceFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification deviceClassification;

        internal LiveDanteExpansionDeviceFactory( LiveDanteExpansionDeviceClassification deviceClassification )
        {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification { get { return deviceClassification; } }

        public override Type DeviceType { get { return typeof( LiveDanteExpansionDeviceDriver ); } }

        /// <summary>
        /// Each call returns a fresh driver. Nothing is cached or reused here.
        /// </summary>
        protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
        {
            return new LiveDanteExpansionDeviceDriver( host, indexOnHost );
        }
    }
}
