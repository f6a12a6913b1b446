using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using Xunit;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteDotNet
{
    [Collection("Console")]
    public class RoutingDeviceEventsTests
    {
        [Fact]
        public void ChannelsAreValidWhileTheDeviceIsActiveAndEachChangeOfThatAndOfCommunicatingIsTold()
        {
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            var validity = new ConcurrentQueue<bool>();
            var communicating = new ConcurrentQueue<bool>();
            EventHandler onValidity = (sender, e) => validity.Enqueue(((RoutingDevice)sender).HasValidChannels);
            EventHandler onCommunicating = (sender, e) => communicating.Enqueue(((RoutingDevice)sender).CanCommunicate);
            RoutingDevice device = null;
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    DanteNetwork.AddDevice("Ddn-Channels");
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == "Ddn-Channels"), "the routing device");
                    device = created.First(d => d.Names.BrowsedName == "Ddn-Channels");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active, "the device active");
                    Assert.True(device.HasValidChannels);
                    device.HasValidChannelsChanged += onValidity;
                    device.CanCommunicateChanged += onCommunicating;

                    DanteNetwork.RemoveDevice("Ddn-Channels");
                    DanteTestBed.WaitFor(() => !device.CanCommunicate, "the device lost");
                    Assert.False(device.HasValidChannels);

                    DanteNetwork.AddDevice("Ddn-Channels");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active, "the device active again");
                    Assert.Equal(new[] { false, true }, validity.ToArray());
                    Assert.Equal(new[] { false, true }, communicating.ToArray());
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    if (device != null)
                    {
                        device.HasValidChannelsChanged -= onValidity;
                        device.CanCommunicateChanged -= onCommunicating;
                    }
                    DanteNetwork.RemoveDevice("Ddn-Channels");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Channels") == null, "the device gone");
                }
            }
        }

        [Fact]
        public void ASampleRateChangeIsTurnedAwayUntilTheDevicesRateIsKnown()
        {
            DanteTestBed.Start();
            using (var device = new RoutingDevice(DanteAPI.Devices))
            {
                Assert.Null(device.SampleRateHandler.LatestStatus);
                Assert.Equal(SampleRateChangeRequestResult.StateUnestablished, device.SampleRateHandler.RequestSetSampleRate(48000));
            }
        }
    }
}
