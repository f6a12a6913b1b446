/*
 * Generic base for device driver factories: DeviceClassification returns the classification given
 * to the constructor unchanged, and DeviceType returns the type argument T.
 */
using System;

using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.TempestDante.IODevice;

namespace XLightBridge.Driver
{
    internal abstract class DriveMenuItemManager<T> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification wrapperLength;

        protected DriveMenuItemManager(DanteDeviceClassification wrapperLength)
        {
            this.wrapperLength = wrapperLength;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return wrapperLength; }
        }

        /// <summary>
        /// typeof(T) is fixed per closed generic type, so each subclass reports the T it supplies.
        /// </summary>
        public override Type DeviceType
        {
            get { return typeof(T); }
        }
    }
}
