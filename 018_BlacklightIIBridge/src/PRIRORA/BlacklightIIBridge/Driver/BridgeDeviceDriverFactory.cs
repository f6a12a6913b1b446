/*
 * Base driver factory that keeps a device classification given at construction and reports the
 * generic argument TDevice as its device type, so a subclass fixes both through its constructor
 * call and its type argument.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    abstract class BridgeDeviceDriverFactory<TDevice> 
        : DeviceDriverFactory
    {
        readonly DanteDeviceClassification deviceClassification;

        protected BridgeDeviceDriverFactory(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        /// <inheritdoc />
        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        /// <inheritdoc />
        public override Type DeviceType
        {
            // Computed from the closed generic type, so no field is stored and each TDevice gives
            // its own result.
            get { return typeof (TDevice); }
        }
    }
}
