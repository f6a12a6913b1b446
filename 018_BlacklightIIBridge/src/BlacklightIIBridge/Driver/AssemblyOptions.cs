/*
 * Base for device driver factories that report the generic argument T as the device type and a
 * classification the subclass passes to the constructor.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;


namespace BlacklightIIBridge.Driver
{
    abstract class AssemblyOptions<T> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected AssemblyOptions(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(T);
    }
}
