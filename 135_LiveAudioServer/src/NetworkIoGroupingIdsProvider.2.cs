/*
 * Maps a device origin to the grouping ID used for network I/O. Discovered and configured devices
 * share one fixed "Configured Network IO" group. Offline-configuration devices use the default
 * provider's group, and unknown or unlisted origins throw.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Groups;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesGroupingIds))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NetworkIoGroupingIdsProvider : IProvidesGroupingIds
    {
        public NetworkIoGroupingIdsProvider()
        {
            // Empty!
        }

        /// <summary>
        /// One shared instance, so discovered and configured origins receive the same object.
        /// </summary>
        static readonly GroupingID ConfiguredNetworkIoGroupingId = new GroupingID("Configured Network IO");

        /// <summary>
        /// The interface is implemented explicitly, so this mapping is only reachable through
        /// IProvidesGroupingIds.
        /// </summary>
        GroupingID IProvidesGroupingIds.GetGroupingId(IODevice.ContextContextRegistryTree origin)
        {
            var deviceOrigin = origin;
            switch(deviceOrigin)
            {
                case IODevice.ContextContextRegistryTree.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");
                case IODevice.ContextContextRegistryTree.Discovered:
                case IODevice.ContextContextRegistryTree.Configured:
                    return ConfiguredNetworkIoGroupingId;
                case IODevice.ContextContextRegistryTree.OfflineConfiguration:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    throw new ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }
}
