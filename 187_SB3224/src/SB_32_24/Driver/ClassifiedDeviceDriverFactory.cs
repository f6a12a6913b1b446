/*
 * Generic base for driver factories whose classification is fixed by the subclass constructor and
 * whose device type comes from the type argument, so a subclass only chooses TDevice and a
 * classification.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace SB_32_24.Driver
{
    abstract class ClassifiedDeviceDriverFactory<TDevice> : DeviceDriverFactory
    {
        /// <summary>
        /// Set once at construction; the DeviceClassification getter returns it unchanged.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        protected ClassifiedDeviceDriverFactory(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return classification;
            }
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(TDevice);
            }
        }
    }
}
