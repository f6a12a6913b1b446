/*
 * Gives device driver factories a shared base that reports a classification fixed at construction
 * and a device type taken from the generic argument TDevice.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace BlacklightIIBridge.Driver {
    internal abstract class BridgeDeviceDriverFactory<TDevice>
        : DeviceDriverFactory {
        private readonly DanteDeviceClassification deviceClassification;

        protected BridgeDeviceDriverFactory(DanteDeviceClassification deviceClassification) {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
            => deviceClassification;

        /// <summary>
        /// TDevice has no constraint, so any type argument is accepted and reported here unchanged.
        /// </summary>
        public override Type DeviceType => typeof (TDevice);
    }
}
