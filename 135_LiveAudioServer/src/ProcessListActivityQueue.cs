/*
 * Maps a device origin to the grouping ID for devices of that origin. Forced and loaded devices
 * share one fixed "Configured Network IO" grouping, detected devices get the default grouping,
 * Unknown is rejected and any other value throws an argument error.
 */
namespace LiveAudioServer
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.TempestDante.IODevice;
    using System;

    /// <summary>
    /// Cares about groupings determined from knowledge about Dante devices.
    /// </summary>
    internal sealed class ProcessListActivityQueue : IProvidesGroupingIds
    {
        /// <summary>
        /// Created once and shared, so every forced or loaded device is given the same grouping ID
        /// instance.
        /// </summary>
        private static readonly GroupingID configuredNetworkIoGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                case DeviceOrigin.Unknown:
                    // Unknown is rejected outright rather than given the default grouping.
                    throw new NotSupportedException("Unknown device origin is not supported");
                case DeviceOrigin.Forced:
                case DeviceOrigin.Loaded:
                    return ProcessListActivityQueue.configuredNetworkIoGroupingId;
                case DeviceOrigin.Detected:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    // Any origin other than the four listed, including an out-of-range cast, ends
                    // here.
                    throw new ArgumentOutOfRangeException(nameof(deviceOrigin));
            }
        }
    }
}
