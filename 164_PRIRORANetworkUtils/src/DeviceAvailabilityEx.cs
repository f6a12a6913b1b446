/*
 * Converts a raw ushort to DeviceAvailablity, returning InvalidOrUndefined for any value that has
 * no named member.
 */
using System;

namespace PRIRORA.NetworkUtils
{
    public static class DeviceAvailabilityEx
    {
        public static DeviceAvailablity GetDeviceAvailablity(this ushort val)
        {
            var ec = (DeviceAvailablity)val;

            return Enum.IsDefined(typeof (DeviceAvailablity), ec)
                ? ec
                : DeviceAvailablity.InvalidOrUndefined;
        }
    }
}
