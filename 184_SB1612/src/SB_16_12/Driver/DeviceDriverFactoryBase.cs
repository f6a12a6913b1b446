/*
 * Gives driver factories a shared base that stores the classification passed to the constructor
 * and reports the generic argument TDriver as DeviceType, so a subclass only chooses TDriver and a
 * classification.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace SB_16_12.Driver
{
    internal abstract class DeviceDriverFactoryBase<TDriver> : DeviceDriverFactory
    {
        protected DeviceDriverFactoryBase(DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        /// <summary>
        /// Returns the value fixed at construction, which the readonly field keeps from changing
        /// later.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        public override Type DeviceType => typeof(TDriver);

        private readonly DanteDeviceClassification deviceClassification;
    }
}
