using System;
using LiveAudioServer;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The grouping ids the audio server's start registers for its Dante devices (ProcessListActivityQueue):
    /// configured devices, added or loaded, go to the configured network I/O group, detected ones to the
    /// default group; a device of unknown origin is refused.
    /// </summary>
    public class NetworkIoGroupingTests
    {
        [Fact]
        public void ConfiguredDevicesShareTheConfiguredGroupAndDetectedOnesTheDefault()
        {
            var provider = (IProvidesGroupingIds)Activator.CreateInstance(
                typeof(NameOptions).Assembly.GetType("LiveAudioServer.ProcessListActivityQueue", true), true);

            Assert.Equal("Configured Network IO", provider.GetGroupingId(DeviceOrigin.Forced).GroupName);
            Assert.Equal("Configured Network IO", provider.GetGroupingId(DeviceOrigin.Loaded).GroupName);
            Assert.Equal(DefaultDeviceGroupingIdsProvider.DefaultGroupingId, provider.GetGroupingId(DeviceOrigin.Detected));
            Assert.Throws<NotSupportedException>(() => provider.GetGroupingId(DeviceOrigin.Unknown));
        }
    }
}
