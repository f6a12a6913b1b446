/*
 * Maps a device origin to the grouping ID used for network IO devices. Configured devices and
 * configured IO descriptors share one static "Configured Network IO" grouping, and default devices
 * get the library's default grouping. An unknown origin, or any other value, throws instead of
 * returning a grouping.
 */
using PRIRORA.SolraLor.Groups;

namespace LiveAudioServer
{
    internal sealed class ConfiguredNetworkIoGroupingIdsProvider : PRIRORA.TempestDante.IODevice.IProvidesGroupingIds
    {
        /// <summary>
        /// Created once per process, so every configured-origin call returns the same GroupingID
        /// instance.
        /// </summary>
        private static readonly GroupingID configuredNetworkIoGroupingId = new GroupingID("Configured Network IO");
        GroupingID PRIRORA.TempestDante.IODevice.IProvidesGroupingIds.GetGroupingId(PRIRORA.IODevice.DeviceOrigin deviceOrigin)
        {
            switch(deviceOrigin)
            {
                case PRIRORA.IODevice.DeviceOrigin.Unknown:
                    throw new System.NotSupportedException("Unknown device origin is not supported");
                case PRIRORA.IODevice.DeviceOrigin.ConfiguredDevice:
                case PRIRORA.IODevice.DeviceOrigin.ConfiguredIoDescriptor:
                    return ConfiguredNetworkIoGroupingIdsProvider.configuredNetworkIoGroupingId;
                case PRIRORA.IODevice.DeviceOrigin.Default:
                    return PRIRORA.TempestDante.IODevice.DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                // Catches enum values outside the four handled cases, including values cast from
                // integers.
                default:
                    throw new System.ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }
}
