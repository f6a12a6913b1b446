/*
 * Abstract IHasDeviceIO base whose DeviceIOCollections getter throws NotSupportedException on
 * every read; the getter is not virtual, so subclasses inherit it unchanged.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using System;

    internal abstract class DeviceBuilderType : IHasDeviceIO
    {
        protected DeviceBuilderType()
        {
        }

        public System.Collections.Generic.IEnumerable<PRIRORA.IODevice.DeviceIOCollection> DeviceIOCollections
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
