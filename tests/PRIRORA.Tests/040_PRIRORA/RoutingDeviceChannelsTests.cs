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

        [Fact]
        public void ALabelSetOnATxChannelArrivesThroughLabelsChangedAndLabels()
        {
            WithActiveDevice("Ddn-Lbl", 2, 0, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceTxChannels.HasObtainedChannels, "the channels");
                TxChannel first = device.DeviceTxChannels.GetChannelByIndex(0);
                var changes = new ConcurrentQueue<string>();
                first.LabelsChanged += (sender, e) => changes.Enqueue(((TxChannel)sender).Labels.Values.FirstOrDefault());
                var request = new global::SolteRen.Routing.ApplyStringRequest("Vox");
                Assert.True(first.RequestSetLabel(request));
                DanteTestBed.WaitFor(() => changes.Count == 1, "the labels changed");
                Assert.True(request.WasSuccessful);
                Assert.Equal("Vox", changes.Single());
                Assert.Equal(new[] { "Vox" }, first.Labels.Values);
                Assert.Same(first, device.DeviceTxChannels.GetChannelByNameOrLabel("Vox"));
            });
        }

        [Fact]
        public void ALabelThatNamesOrLabelsAnotherChannelIsRefusedAndARemovedLabelIsGone()
        {
            WithActiveDevice("Ddn-Lbl2", 2, 0, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceTxChannels.HasObtainedChannels, "the channels");
                TxChannel first = device.DeviceTxChannels.GetChannelByIndex(0);
                TxChannel second = device.DeviceTxChannels.GetChannelByIndex(1);
                var answered = new ConcurrentQueue<global::SolteRen.Request>();
                Action<global::SolteRen.Routing.ApplyStringRequest> onAnswer = answered.Enqueue;
                first.RequestSetLabel(new global::SolteRen.Routing.ApplyStringRequest("Vox") { Callback = onAnswer });
                second.RequestSetLabel(new global::SolteRen.Routing.ApplyStringRequest("Vox") { Callback = onAnswer });
                second.RequestSetLabel(new global::SolteRen.Routing.ApplyStringRequest("01") { Callback = onAnswer });
                DanteTestBed.WaitFor(() => answered.Count == 3, "the answers");
                Assert.Equal(new[] { global::SolteRen.Result.AUD_SUCCESS, global::SolteRen.Result.AUD_DR_ERR_LABEL_EXISTS, global::SolteRen.Result.AUD_DR_ERR_OTHER_CANONICAL_NAME },
                    answered.Select(r => r.Result).ToArray());

                var removed = new global::SolteRen.BlankRequest();
                Assert.True(first.RequestRemoveLabel(removed));
                DanteTestBed.WaitFor(() => removed.ReceivedResponse && first.Labels.Count == 0, "the label removed");
                Assert.True(removed.WasSuccessful);
                Assert.Null(device.DeviceTxChannels.GetChannelByNameOrLabel("Vox"));
                Assert.Empty(second.Labels);
            });
        }

        [Fact]
        public void AChannelNameRequestRenamesTheChannelAndRemovingTheNameGivesBackItsDefault()
        {
            WithActiveDevice("Ddn-Name", 1, 2, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceRxChannels.HasObtainedChannels, "the channels");
                RxChannel rx = device.DeviceRxChannels.GetChannelByIndex(1);
                Assert.True(rx.RequestSetName(new global::SolteRen.Routing.ApplyStringRequest("Mix L")));
                DanteTestBed.WaitFor(() => rx.Name == "Mix L", "the RX channel renamed");
                Assert.Same(rx, device.DeviceRxChannels.GetChannelByName("Mix L"));
                Assert.True(rx.RequestRemoveName(new global::SolteRen.BlankRequest()));
                DanteTestBed.WaitFor(() => rx.Name == "02", "the RX channel's default name");

                TxChannel tx = device.DeviceTxChannels.GetChannelByIndex(0);
                var renamed = new ConcurrentQueue<string>();
                tx.NameChanged += (sender, e) => renamed.Enqueue(tx.Name);
                Assert.True(tx.RequestSetName(new global::SolteRen.Routing.ApplyStringRequest("In 1")));
                DanteTestBed.WaitFor(() => renamed.Count == 1, "the TX channel renamed");
                Assert.Equal("In 1", renamed.Single());
                Assert.Equal("01", tx.DefaultName);
            });
        }
    }
}
