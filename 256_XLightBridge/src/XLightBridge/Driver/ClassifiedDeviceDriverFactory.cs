/*
 * Generic base for driver factories that keep the classification given at construction and report
 * TDevice as the device type, leaving subclasses to create the instances.
 */
namespace XLightBridge.Driver
{
    using System;

    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal abstract class ClassifiedDeviceDriverFactory<TDevice> :
        DeviceDriverFactory
    {
        private readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification;

        protected ClassifiedDeviceDriverFactory(PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        /// <summary>
        /// Derived from the type argument, so DeviceDriver.DriverFactory reports DeviceDriver
        /// without any extra code.
        /// </summary>
        public override Type DeviceType => typeof(TDevice);
    }
}
