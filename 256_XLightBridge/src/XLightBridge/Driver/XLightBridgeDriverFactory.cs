/*
 * Abstract base for device driver factories that report a classification fixed at construction and
 * give the generic argument T as the device type.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace XLightBridge.Driver
{
    internal abstract class XLightBridgeDriverFactory<T> : DeviceDriverFactory
    {
        /// <summary>
        /// Read-only and set once in the constructor, so it stays the same for the factory's
        /// lifetime.
        /// </summary>
        private readonly DanteDeviceClassification deviceClassification;

        protected XLightBridgeDriverFactory(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        /// <summary>
        /// For example, a subclass built with T as FooDevice reports typeof(FooDevice).
        /// </summary>
        public override Type DeviceType => typeof(T);
    }
}
