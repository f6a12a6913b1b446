/*
 * Maps a device's origin to the grouping it belongs under, as one shared MEF part for
 * IProvidesGroupingIds. Devices configured on the network and devices recently discovered on it
 * share one fixed grouping. Unconfigured devices fall back to the default provider's grouping. An
 * unknown or out-of-range origin throws.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesGroupingIds))]
    internal sealed class ConfiguredNetworkIoGroupingIds : IProvidesGroupingIds
    {
        private static readonly GroupingID configuredGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
             switch (deviceOrigin)
             {
                 case DeviceOrigin.Unknown:
                     throw new NotSupportedException("Unknown device origin is not supported");
                 case DeviceOrigin.ConfiguredOnNetwork:
                 // Recently discovered devices fall through to the same grouping as configured
                 // ones, so they are grouped together before they are configured.
                 case DeviceOrigin.RecentlyDiscoveredOnNetwork:
                     return configuredGroupingId;
                 case DeviceOrigin.Unconfigured:
                     return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;

                 default:
                     throw new ArgumentOutOfRangeException("deviceOrigin");
             }
        }

    }
}
