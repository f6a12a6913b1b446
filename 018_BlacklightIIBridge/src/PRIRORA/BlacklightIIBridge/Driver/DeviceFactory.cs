/*
 * Abstract base for device driver factories that report a classification fixed at construction and
 * the generic argument T as the device type.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    abstract class DeviceFactory<T> : DeviceDriverFactory
    {
        protected DeviceFactory(DanteDeviceClassification designator) => this.designator = designator;

        public override DanteDeviceClassification DeviceClassification => designator;

        /// <summary>
        /// T has no constraint, so any type can be reported as the device type.
        /// </summary>
        public override Type DeviceType => typeof(T);

        readonly DanteDeviceClassification designator;
    }
}
