/*
 * Base for holders without device I/O collections: every read of DeviceIOCollections throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class UnsupportedDeviceIOHolder : IHasDeviceIO
    {
        protected UnsupportedDeviceIOHolder() { }

        public IEnumerable<DeviceIOCollection> DeviceIOCollections => throw new NotSupportedException();
    }
}
