/*
 * Abstract driver factory base that reports a classification fixed at construction and a device
 * type taken from TDevice, so a subclass only chooses TDevice and passes a classification.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal abstract class FunctionTypeActivityService<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification deviceClassification;
        /// <summary>
        /// MEF sets this field after construction, so it is still null inside constructors.
        /// </summary>
        [Import]
        protected ResourceImporter containerInstance;

        protected FunctionTypeActivityService(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return deviceClassification; }
        }

        public override Type DeviceType
        {
            get { return typeof(TDevice); }
        }
    }
}
