using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class SdpDeviceTests
    {
        [Fact]
        public void AnSdpDeviceOnAKnownHostStartsOfflineInTheDefaultGroupAndGivesNoDeviceSettings()
        {
            var sdpHost = new Host("Stream A", new DeviceID("0a1b2c3d4e5f"), SdpDevice.Classification);
            var danteHost = new Host("Stage Box", new DeviceID("5f4e3d2c1b0a"), new Classification("Test Stage Box", false));
            NetManager.Instance.Domains.Register(sdpHost, danteHost);
            try
            {
                sdpHost.NetStatus = NetworkStatus.Online;

                var device = new SdpDevice(sdpHost);
                NetManager.Instance.Domains.AssignToGroup(danteHost.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

                Assert.Same(sdpHost, device.Host);
                Assert.Equal("0a1b2c3d4e5f", device.Guid);
                Assert.Equal(NetworkStatus.Offline, sdpHost.NetStatus);
                Assert.Equal(DefaultDeviceGroupingIdsProvider.DefaultGroupingId.GroupName, sdpHost.GroupingID.GroupName);
                Assert.Null(sdpHost.GetSettings());
                Assert.Equal("Stage Box", danteHost.GetSettings().Name);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(sdpHost.Address, danteHost.Address).ToArray();
            }
        }
    }
}
