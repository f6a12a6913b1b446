/*
 * Abstract IHasDeviceIO implementation whose DeviceIOCollections property throws
 * NotSupportedException whenever it is read.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class WindowTypeMethodTree : IHasDeviceIO
    {
        protected WindowTypeMethodTree()
        {
        }

        public IEnumerable<DeviceIOCollection> DeviceIOCollections => throw new NotSupportedException();
    }
}
