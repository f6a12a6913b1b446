using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.DanteDotNet.Routing;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Domains;
using Xunit;
using BrowsingDevice = SolteRen.Browsing.Device;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;
using DanteRuntime = PRIRORA.DanteDotNet.DanteRuntime;
using DeviceState = SolteRen.Routing.DeviceState;
using DomainHandler = PRIRORA.DanteDotNet.Domains.DomainHandler;
using RxStatus = SolteRen.ConMon.RxStatus;

namespace PRIRORA.Tests.DanteDotNet
{
    [Collection("Console")]
    public class BrowsingTests
    {
        [Fact]
        public void ADeviceAddedToTheNetworkIsBrowsedOnlineAndItsLeavingIsTold()
        {
            var added = new ConcurrentQueue<string>();
            var removed = new ConcurrentQueue<string>();
            EventHandler<NodeEventArgs> onAdded = (sender, e) => added.Enqueue(e.Node.Name);
            EventHandler<NodeEventArgs> onRemoved = (sender, e) => removed.Enqueue(e.Node.Name);
            using (DanteTestBed.Browse())
            {
                DanteAPI.Browser.NodeAdded += onAdded;
                DanteAPI.Browser.NodeRemoved += onRemoved;
                try
                {
                    DanteNetwork.AddDevice("Ddn-Browsed");
                    DanteTestBed.WaitFor(() => DanteAPI.Browser.GetDeviceNetworkStatus("Ddn-Browsed") == NodeNetworkStatus.Online, "the device online");
                    Assert.Contains("Ddn-Browsed", added);

                    DanteNetwork.RemoveDevice("Ddn-Browsed");
                    DanteTestBed.WaitFor(() => removed.Contains("Ddn-Browsed"), "the device removed");
                    Assert.Null(PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Browsed"));
                }
                finally
                {
                    DanteAPI.Browser.NodeAdded -= onAdded;
                    DanteAPI.Browser.NodeRemoved -= onRemoved;
                    DanteNetwork.RemoveDevice("Ddn-Browsed");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Browsed") == null, "the device gone");
                }
            }
        }
    }

    [Collection("Console")]
    public class RoutingTests
    {
        [Fact]
        public void ABrowsedDeviceIsOpenedForRoutingAndBecomesActive()
        {
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    DanteNetwork.AddDevice("Ddn-Routed");
                    DanteTestBed.WaitFor(() => created.Any(device => device.Names.BrowsedName == "Ddn-Routed"), "the routing device");
                    RoutingDevice routingDevice = created.First(device => device.Names.BrowsedName == "Ddn-Routed");

                    DanteTestBed.WaitFor(() => routingDevice.State == DeviceState.Active, "the device active");
                    Assert.True(routingDevice.CanCommunicate);
                    Assert.Contains(routingDevice, RoutingDevice.All);
                    Assert.Equal(NodeNetworkStatus.Online, routingDevice.NodeNetworkStatus);
                    Assert.Same(routingDevice, PRIRORA.DanteDotNet.Routing.DeviceExtensions.ResolveNameToDevice("Ddn-Routed"));
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    DanteNetwork.RemoveDevice("Ddn-Routed");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Routed") == null, "the device gone");
                }
            }
        }

        [Fact]
        public void TheDeviceFactoryBuildsARemoteDeviceAndDisposesOfIt()
        {
            DanteTestBed.Start();
            var factory = new DeviceFactory(DanteAPI.Devices);
            var destroyed = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onDestroyed = (sender, e) => destroyed.Enqueue(e.RoutingDevice);
            Devices.DeviceDestroyed += onDestroyed;
            int begun = 0, ended = 0;
            var callbacks = new TaskCallbacks { BeginTaskCallback = () => begun++, EndTaskCallback = () => ended++ };
            try
            {
                DanteNetwork.AddDevice("Ddn-Built");
                RoutingDevice device = factory.BuildRemoteDeviceAsync("Ddn-Built", callbacks).Result;

                Assert.NotNull(device);
                Assert.True(device.IsOpen);
                Assert.Contains(device, RoutingDevice.All);

                factory.DisposeRoutingDeviceAsync(device, callbacks).Wait();
                Assert.DoesNotContain(device, RoutingDevice.All);
                Assert.Contains(device, destroyed);
                Assert.Equal(2, begun);
                Assert.Equal(2, ended);
            }
            finally
            {
                Devices.DeviceDestroyed -= onDestroyed;
                DanteNetwork.RemoveDevice("Ddn-Built");
            }
        }
    }

    [Collection("Console")]
    public class ConMonTests
    {
        private static Client ConnectedClient(string name)
        {
            DanteTestBed.Start();
            var config = new ClientConfig(name, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 };
            var client = new Client(config, DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            client.AutoConnect();
            DanteTestBed.WaitFor(() => client.State == ClientState.Connected, "the client connected");
            return client;
        }

        [Fact]
        public void ASubscriptionToADevicesKeepaliveFollowsTheDeviceOnAndOffTheNetwork()
        {
            Client client = ConnectedClient("ddn-keepalive");
            var statuses = new ConcurrentQueue<RxStatus>();
            client.ConfiguredChannelSubscriptions.SubscriptionStatusChanged += (sender, e) => statuses.Enqueue(e.Subscription.RxStatus);
            try
            {
                Assert.True(client.DeviceChannelSubscriber.Subscribe(new SubscriptionRequest(ChannelType.KeepAlive, "Ddn-Kept")));
                Assert.True(client.ChannelsSubscriber.Subscribe(new SubscriptionRequest(ChannelType.Status, "Ddn-Kept")));
                Func<ClientSubscription> keepalive = () => client.DeviceChannelSubscriber.AllSubscriptions.SingleOrDefault(s => s.Channel == ChannelType.KeepAlive);
                DanteTestBed.WaitFor(() => keepalive() != null, "the keepalive subscription");
                Assert.Equal(RxStatus.NoConnection, keepalive().RxStatus);

                DanteNetwork.AddDevice("Ddn-Kept");
                DanteTestBed.WaitFor(() => keepalive().RxStatus == RxStatus.Unicast, "the device resolved");
                DanteTestBed.WaitFor(() => statuses.Contains(RxStatus.Unicast), "the status subscription resolved");

                DanteNetwork.RemoveDevice("Ddn-Kept");
                DanteTestBed.WaitFor(() => keepalive().RxStatus == RxStatus.NoConnection, "the device lost");
            }
            finally
            {
                DanteNetwork.RemoveDevice("Ddn-Kept");
                client.Disconnect();
            }
        }

        [Fact]
        public void MonitoringMessagesAreRegisteredForOnceOnly()
        {
            Client client = ConnectedClient("ddn-registrar");
            try
            {
                var first = new MonitoringMessageRequest(ChannelType.Status, ChannelDirection.RX, true);
                client.MessagingConfiguration.RequestReceiveMonitoringMessages(first);
                DanteTestBed.WaitFor(() => client.ChannelRegistrar.InboundMonitoringChannels.Contains(ChannelType.Status), "the registration");
                Assert.True(first.WasSuccessful);

                var again = new MonitoringMessageRequest(ChannelType.Status, ChannelDirection.RX, true);
                client.ChannelRegistrar.RequestReceiveMonitoringMessages(again);
                Thread.Sleep(200);
                Assert.False(again.ReceivedResponse);
                Assert.Empty(client.ChannelRegistrar.OutboundMonitoringChannels);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void AClientComponentQueuesNothingWhileTheClientIsDisconnected()
        {
            Client client = ConnectedClient("ddn-offline");
            client.Disconnect();

            Assert.False(client.ChannelsSubscriber.Subscribe(new SubscriptionRequest(ChannelType.KeepAlive, "Ddn-Nowhere")));
            Assert.True(client.DeviceChannelSubscriber.Subscribe(new SubscriptionRequest(ChannelType.KeepAlive, "Ddn-Nowhere")));
        }
    }

    [Collection("Console")]
    public class DomainTests
    {
        [Fact]
        public void TheDomainHandlerDiscoversAndTellsTheAdHocDomainAndTheManualManager()
        {
            DanteTestBed.Start();
            DomainHandler handler = DanteAPI.DomainHandler;
            var discovery = new DomainHandlerRequest();
            handler.RequestStartDiscovery(discovery);
            DanteTestBed.WaitFor(() => handler.State == DomainHandlerState.Discovering, "discovery");

            Assert.True(handler.IsInUnmanagedDomain());
            DanteDomainInfo domain = handler.GetCurrentDomainInfo();
            Assert.True(domain.IsAdHocDomain);
            Assert.Equal(AdHocDomainExtensions.PreferredAdHocName, domain.GetCheckedName());

            handler.RequestSetManualDdm(new SetManualDdmRequest("ddm.example", 8000));
            var address = new GetAddressRequest();
            handler.RequestGetAddress(address);
            DanteTestBed.WaitFor(() => address.ReceivedResponse, "the address");
            Assert.Equal("ddm.example", address.HostnameOrIpAddress);
            Assert.Equal(8000, address.Port);
        }

        [Fact]
        public void ConnectingFailsWithNoManagerOnTheNetwork()
        {
            DanteTestBed.Start();
            var connect = new InitiateConnectionRequest("user", "secret");
            DanteAPI.DomainHandler.RequestInitiateConnection(connect);
            DanteTestBed.WaitFor(() => connect.ReceivedResponse, "the answer");

            Assert.False(connect.WasSuccessful);
            Assert.Equal(Result.AUD_ERR_INVALIDSTATE, connect.Result);
        }
    }

    [Collection("Console")]
    public class NetworkInterfaceTests
    {
        [Fact]
        public void TheInterfacesTheSpecificationNamesAreConfiguredOnceThroughTheConMonManager()
        {
            DanteTestBed.Start();
            DanteNetwork.AddInterface(DanteTestBed.PrimaryAdapter, new byte[] { 0x02, 0, 0, 0, 0, 0x40 });
            var manager = DanteAPI.NetworkInterfaceManager;
            int completions = 0;
            manager.NetworkInterfaceConfigurationCompleted += (sender, e) => completions++;

            manager.ConfigureNetworkInterfaces();
            manager.ConfigureNetworkInterfaces();

            Assert.Equal(1, completions);
            Assert.True(manager.NetworkInterfaceConfigurationIsComplete);
            Assert.Equal(ConfigurationMode.ToSpecification, manager.AppliedConfigurationMode);
            Assert.False(manager.WillNotConfigureNetworkInterfaces);
            Assert.Single(manager.NetworkInterfaceIndices);
        }
    }
}
