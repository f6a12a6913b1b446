/*
 * Maps a device origin to a grouping id and is exported as one shared instance. Unicast and
 * multicast origins share a fixed "Configured Network IO" id, and the Ethernet origin gets the
 * default id. Unknown and any unlisted value both throw.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesGroupingIds))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NetworkTypeActivityService : IProvidesGroupingIds
    {
        /// <summary>
        /// A single static instance is returned for both unicast and multicast, so both origins
        /// compare equal as one group.
        /// </summary>
        private static readonly GroupingID configuredNetworkIoGroupingId = new GroupingID("Configured Network IO");
        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                // Unknown throws NotSupportedException, while values outside the enum's listed
                // cases throw ArgumentOutOfRangeException.
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");
                case DeviceOrigin.UnicastSpec:
                case DeviceOrigin.MulticastSpec:
                    return configuredNetworkIoGroupingId;
                case DeviceOrigin.EthernetSpec:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    throw new ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }
}
