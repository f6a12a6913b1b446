/*
 * Links the Live Dante Expansion classification to its driver type and builds driver instances.
 * The classification comes in through the constructor and is returned unchanged. DeviceType and
 * CreateDevice both name LiveDanteExpansionDeviceDriver, so they must be changed together.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.LiveDanteExpansion.Driver
{
    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification deviceClassification;
        
        
        internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }


        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }


        public override Type DeviceType
        {
            get { return typeof( LiveDanteExpansionDeviceDriver ); }
        }


        /// <summary>
        /// Each call makes a new driver for the given host and index.
        /// </summary>
        protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
        {
            return new LiveDanteExpansionDeviceDriver( host, indexOnHost );
        }

    }
}
