using System;
using System.Collections.Concurrent;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using Xunit;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteDotNet
{
    [Collection("Console")]
    public class RoutingDeviceChannelsTests
    {
        /// <summary>
        /// Browses until the routing device for this network device is active; the device is taken
        /// off the network again when the test ends.
        /// </summary>
        private static void WithActiveDevice(string name, int txChannels, int rxChannels, Action<RoutingDevice> test, params string[] alsoRemove)
        {
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    DanteNetwork.AddDevice(name, txChannels, rxChannels);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == name), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == name);
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active, "the device active");
                    test(device);
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    foreach (string networkName in alsoRemove.Concat(new[] { name }))
                    {
                        DanteNetwork.RemoveDevice(networkName);
                        DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(networkName) == null, "the device gone");
                    }
                }
            }
        }

        [Fact]
        public void AnActiveDevicesChannelsAreObtainedAndListedAndDroppedWhenItLeaves()
        {
            WithActiveDevice("Ddn-Chan", 4, 2, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceTxChannels.HasObtainedChannels && device.DeviceRxChannels.HasObtainedChannels, "the channels");
                Assert.Equal(new[] { "01", "02", "03", "04" }, device.DeviceTxChannels.AllChannels.Select(c => c.Name));
                Assert.Equal(new[] { "01", "02" }, device.DeviceRxChannels.AllChannels.Select(c => c.Name));
                TxChannel third = device.DeviceTxChannels.GetChannelByIndex(2);
                Assert.Same(third, device.DeviceTxChannels.GetChannelByName("03"));
                Assert.Equal("03", third.DefaultName);
                Assert.Same(device, third.HostDevice);
                Assert.Same(device, device.DeviceRxChannels.GetChannelByName("02").HostDevice);
                Assert.Null(device.DeviceTxChannels.GetChannelByIndex(4));

                var obtained = new ConcurrentQueue<bool>();
                device.DeviceTxChannels.HasObtainedChannelsChanged += (sender, e) => obtained.Enqueue(((DeviceTxChannels)sender).HasObtainedChannels);
                DanteNetwork.RemoveDevice("Ddn-Chan");
                DanteTestBed.WaitFor(() => obtained.Count == 1, "the channels dropped");
                Assert.Empty(device.DeviceTxChannels.AllChannels);
                Assert.False(third.IsEnabled);
                Assert.Null(third.HostDevice);

                DanteNetwork.AddDevice("Ddn-Chan", 4, 2);
                DanteTestBed.WaitFor(() => obtained.Count == 2, "the channels obtained again");
                Assert.Equal(new[] { false, true }, obtained.ToArray());
                Assert.Equal(4, device.DeviceTxChannels.AllChannels.Length);
            });
        }

        [Fact]
        public void ARenameRenamesTheDeviceOnTheNetworkAndTheDeviceFollowsUnderItsNewName()
        {
            WithActiveDevice("Ddn-Old", 2, 0, device =>
            {
                var renames = new ConcurrentQueue<RenameEventArgs>();
                device.NameChanged += (sender, e) => renames.Enqueue(e);
                device.RequestRename("Ddn-New");
                DanteTestBed.WaitFor(() => renames.Count == 1, "the rename");
                Assert.Equal("Ddn-Old", renames.Single().OldName);
                Assert.Equal("Ddn-New", renames.Single().NewName);
                DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-New") != null, "the device browsed under its new name");
                DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Old") == null, "the old name gone");
                DanteTestBed.WaitFor(() => device.State == DeviceState.Active && device.DeviceTxChannels.HasObtainedChannels, "the device active again");
                Assert.Equal("Ddn-New", device.Names.BrowsedName);
                Assert.Single(renames);
            }, "Ddn-New");
        }
    }
}
