/*
 * Lets a subclass fix its Dante device classification once, in its constructor, and reports it
 * together with the generic device type through the base factory's properties.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace BlacklightIIBridge.Driver
{
    internal abstract class BridgeDeviceDriverFactory<TDevice> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected BridgeDeviceDriverFactory(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;
        /// <summary>
        /// Taken from the type argument, so each closed subclass reports the device type it was
        /// declared with.
        /// </summary>
        public override Type DeviceType => typeof(TDevice);
    }
}
