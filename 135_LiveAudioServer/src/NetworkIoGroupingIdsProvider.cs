/*
 * Maps a device origin to a grouping ID. Local and remote devices share the static "Configured
 * Network IO" ID, and OtherKnown gets the default grouping ID. Unknown throws
 * NotSupportedException, and any other value throws ArgumentOutOfRangeException.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    internal sealed class NetworkIoGroupingIdsProvider : IProvidesGroupingIds
    {
        /// <summary>
        /// A single static instance, so every local or remote lookup returns the same object.
        /// </summary>
        private static readonly GroupingID configuredNetworkIoGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");
                case DeviceOrigin.Local:
                case DeviceOrigin.Remote:
                    return configuredNetworkIoGroupingId;
                case DeviceOrigin.OtherKnown:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceOrigin));
            }
        }
    }
}
