/*
 * Abstract IHasDeviceIO base; reading DeviceIOCollections throws NotSupportedException at once,
 * before any enumeration starts.
 */
using System;
using System.Collections.Generic;


namespace PRIRORA.IODevice.Control
{
    // class DeviceIOPlaceholder

    internal abstract class DeviceIOPlaceholder : IHasDeviceIO
    {
        protected DeviceIOPlaceholder()
        {
        }

        public IEnumerable<DeviceIOCollection> DeviceIOCollections => throw new NotSupportedException();
    }
}
