/*
 * Keeps a driver factory's classification fixed at construction and reports the generic type
 * argument as its device type. Each device-creation request is packed into a construction-args
 * object and handed to the subclass's CreateDriver.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.IODevice;
    using System;
    using PRIRORA.DanteStageBox.Driver.Construction;

    internal abstract class ClassifiedDeviceDriverFactory<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification deviceClassification;

        protected ClassifiedDeviceDriverFactory(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        public sealed override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return deviceClassification;
            }
        }

        /// <summary>
        /// Taken from the type argument, so each subclass reports the device type it was declared
        /// with.
        /// </summary>
        public sealed override Type DeviceType
        {
            get
            {
                return typeof(TDevice);
            }
        }

        /// <summary>
        /// Sealed so that subclasses cannot skip the args packaging; host and index pass through
        /// unchanged.
        /// </summary>
        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
        {
            return CreateDriver(new DeviceDriverConstructionArgs(host, indexOnHost));
        }

        protected abstract DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs args);
    }
}
