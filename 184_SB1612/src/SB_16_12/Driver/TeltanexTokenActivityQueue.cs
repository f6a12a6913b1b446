/*
 * Driver factory base that reports the classification fixed at construction and typeof(TDriver) as
 * the device type it produces.
 */
namespace SB_16_12.Driver
{
    using System;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal abstract class TeltanexTokenActivityQueue<TDriver>: DeviceDriverFactory
    {
        /// <summary>
        /// This value is set once by the subclass constructor and returned unchanged by
        /// DeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification classification;

        protected TeltanexTokenActivityQueue(DanteDeviceClassification classification)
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
                return typeof(TDriver);
            }
        }
    }
}
