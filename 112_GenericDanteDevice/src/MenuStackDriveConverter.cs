using System;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;

namespace GenericDanteDevice {
    /// <summary>Overrides the default functionality of the supplied DeviceDriverFactory allowing use of this device's driver.</summary>
    internal  class MenuStackDriveConverter : DeviceDriverFactory {
        /// <summary>Keeps the classification of the devices this factory creates.</summary>
        internal MenuStackDriveConverter(
            VectorHelperDriveConverter nameToken
        ) {
            // The classification is stored as its base type, so the property below returns it
            // without knowing the concrete class.
            this.nameToken = nameToken ;
        }
        private readonly DanteDeviceClassification nameToken ;

        /// <summary>Returns the classification passed to the constructor.</summary>
        public override DanteDeviceClassification DeviceClassification {
            get {
                return nameToken;
            }
        }
        /// <summary>Returns the type of the driver this factory creates.</summary>
        public override Type DeviceType { 
            get {
                // Must name the same type CreateDevice builds, or the reported type and the
                // created driver would disagree.
                return typeof(PackageServiceDriveConverter) ;

            }
        }
        /// <summary>Creates instances of the driver for your device model.</summary>
        protected override DeviceDriverBase CreateDevice(
            IHostsDevices       host,
            ushort              indexOnHost
        ) {
            // The host and index are passed through unchanged; the driver asserts that the host is
            // not null.
            return new PackageServiceDriveConverter(host, indexOnHost) ;
        }
    }
}
