/*
 * Base for device driver factories: it reports the classification passed by the subclass and the
 * generic argument as the device type.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    abstract class QueueTableMemoryResolver<T> : DeviceDriverFactory
    {
        protected QueueTableMemoryResolver( DanteDeviceClassification classification )
        {
            _deviceClassification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => _deviceClassification;

        public override Type DeviceType => typeof( T );

        /// <summary>
        /// Filled in by MEF after construction, so it is still null inside the constructor and only
        /// usable once composition has run.
        /// </summary>
        [Import]
        protected ResourceImporter _resources;

        readonly DanteDeviceClassification _deviceClassification;
    }
}
