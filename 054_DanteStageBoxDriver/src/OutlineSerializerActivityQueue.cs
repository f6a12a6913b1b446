/*
 * Base for device driver factories whose driver type is the type argument and whose classification
 * is fixed at construction. The sealed create step packs the host and the device's index on that
 * host into construction args and hands them to the build method that each subclass implements.
 */
using System;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class OutlineSerializerActivityQueue<T0> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification deviceClassification;

        protected abstract DeviceDriverBase BuildAssistant(DeviceDriverConstructionArgs args);

        protected OutlineSerializerActivityQueue(DanteDeviceClassification deviceClassification)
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

        public sealed override Type DeviceType
        {
            get
            {
                return typeof(T0);
            }
        }

        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return BuildAssistant(new DeviceDriverConstructionArgs(host, indexOnHost));
        }
    }
}
