using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolteRen.Browsing;
using SolteRen.ConMon;
using SolteRen.Domains;
using SolteRen.Routing;
using Xunit;
using BrowsingDevice = SolteRen.Browsing.Device;
using DapiEnvironment = SolteRen.DapiEnvironment;
using DanteResult = SolteRen.Result;
using DanteRuntime = SolteRen.Runtime.DanteRuntime;
using RoutingDevice = SolteRen.Routing.Device;

namespace PRIRORA.Tests.SolteRen
{
    /// <summary>
    /// Runs the Dante event loop over the stand-in library for a given number of steps.
    /// </summary>
    internal sealed class SteppedRuntime : DanteRuntime
    {
        public SteppedRuntime(DapiEnvironment environment) : base(environment, new TraceSource("DanteRuntime")) { }

        public bool WorkIsAvailable { get; set; }

        public List<uint> Submissions { get; } = new List<uint>();

        public void Step(int steps)
        {
            DanteEventLoop(() => steps-- > 0);
        }

        protected override bool RuntimeWorkIsAvailable() { return WorkIsAvailable; }

        protected override void RuntimeSubmitExternalRequests(uint allowedDurationMs) { Submissions.Add(allowedDurationMs); }
    }

    [Collection("Console")]
    public class DanteRuntimeTests
    {
        [Fact]
        public void EventLoopSubmitsExternalRequestsOnlyWhileWorkIsAvailable()
        {
            using (var environment = new DapiEnvironment())
            {
                var runtime = new SteppedRuntime(environment);

                runtime.Step(2);
                Assert.Empty(runtime.Submissions);

                runtime.WorkIsAvailable = true;
                runtime.Step(2);
                Assert.Equal(new uint[] { 10, 10 }, runtime.Submissions);
            }
        }
    }

    [Collection("Console")]
    public class NetworkBrowsingTests
    {
        private sealed class NetworkBrowser : Browser
        {
            static NetworkBrowser() { SetTrace(new TraceSource("Browser")); }

            public NetworkBrowser(DapiEnvironment environment) : base(environment, false) { }

            public int NetworkChanges { get; private set; }
            public List<NetworkNode> Added { get; } = new List<NetworkNode>();
            public List<NetworkNode> Modified { get; } = new List<NetworkNode>();
            public List<NetworkNode> Removed { get; } = new List<NetworkNode>();

            public void RequestRestart(RestartRequest request) { Restart(request); }

            protected override void OnNetworkChanged() { NetworkChanges++; }
            protected override void OnNodeAdded(NetworkNode node) { Added.Add(node); }
            protected override void OnNodeModified(NetworkNode node) { Modified.Add(node); }
            protected override void OnNodeRemoved(NetworkNode node) { Removed.Add(node); }
        }

        [Fact]
        public void BrowserFindsNoDevicesUntilOneIsAddedAndLosesItWhenItLeaves()
        {
            using (var environment = new DapiEnvironment())
            using (var browser = new NetworkBrowser(environment))
            {
                var runtime = new SteppedRuntime(environment);
                Assert.True(browser.Start(new int[0]));
                runtime.Step(2);

                Assert.Equal(1, browser.NetworkChanges);
                Assert.Empty(browser.Added);
                Assert.Empty(BrowsingDevice.GetAllValidDevices());

                DanteNetwork.AddDevice("Browsed-Stagebox");
                runtime.Step(1);
                var device = Assert.IsType<BrowsingDevice>(Assert.Single(browser.Added));
                Assert.Equal("Browsed-Stagebox", device.Name);
                Assert.True(device.InContact);
                Assert.Same(device, Assert.Single(BrowsingDevice.GetAllValidDevices()));

                DanteNetwork.RemoveDevice("Browsed-Stagebox");
                runtime.Step(1);
                Assert.Same(device, Assert.Single(browser.Removed));
                Assert.True(device.IsInvalidated);
                Assert.Empty(BrowsingDevice.GetAllValidDevices());
                Assert.True(browser.Stop());
            }
        }

        [Fact]
        public void RestartFindsTheSameDeviceAgain()
        {
            using (var environment = new DapiEnvironment())
            using (var browser = new NetworkBrowser(environment))
            {
                var runtime = new SteppedRuntime(environment);
                DanteNetwork.AddDevice("Restarted-Stagebox");
                try
                {
                    browser.Start(null);
                    runtime.Step(1);
                    var device = Assert.Single(browser.Added);
                    var restart = new RestartRequest();

                    browser.RequestRestart(restart);
                    runtime.Step(1);

                    Assert.Equal(DanteResult.AUD_SUCCESS, restart.Result);
                    Assert.Same(device, Assert.Single(browser.Removed));
                    Assert.Same(device, Assert.Single(browser.Modified));
                    Assert.False(device.IsInvalidated);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Restarted-Stagebox");
                    runtime.Step(1);
                }
            }
        }
    }

    [Collection("Console")]
    public class RoutingDeviceOpenTests
    {
        private sealed class TestDevices : Devices
        {
            static TestDevices() { SetTrace(new TraceSource("Devices")); }

            public TestDevices(DapiEnvironment environment) : base(environment, 4) { }
        }

        private sealed class TestRoutingDevice : RoutingDevice
        {
            static TestRoutingDevice() { SetTrace(new TraceSource("RoutingDevice")); }

            public TestRoutingDevice(Devices devices) : base(devices) { }

            public List<DeviceState> States { get; } = new List<DeviceState>();

            public void Open(OpenRemoteRequest request) { OpenRemote(request); }

            protected override void UpdateState(int stateUpdateReason, object stateUpdateData) { SetState((DeviceState)stateUpdateData); }
            protected override void HandleStateChanged(DeviceState oldState, DeviceState newState) { States.Add(newState); base.HandleStateChanged(oldState, newState); }
            protected override void EnterState(DeviceState currState, DeviceState nextState, object stateUpdateData) { }
            protected override void ExitState(DeviceState currState, DeviceState nextState, object stateUpdateData) { }
            protected override void RefreshTxChannels() { }
            protected override void RefreshRxChannels() { }
            protected override void RefreshTxNames() { }
            protected override void TxChannelMarkStale(uint index) { }
            protected override void RxChannelMarkStale(uint index) { }
            protected override void InvalidateAllChannels() { }
            protected override void TraceEvent(Enum level, int id, string format, params object[] args) { }
            protected override ManagerInterface[] FetchConfiguredNetworkInterfaces() { return null; }
            protected override void RequestUpdateStaleComponent(DeviceComponentId deviceComponentId) { }
        }

        [Fact]
        public void OpenedDeviceResolvesOnceItIsOnTheNetwork()
        {
            using (var environment = new DapiEnvironment())
            using (var devices = new TestDevices(environment))
            using (var device = new TestRoutingDevice(devices))
            {
                var runtime = new SteppedRuntime(environment);
                var open = new OpenRemoteRequest("Routed-Stagebox", false);

                device.Open(open);
                runtime.Step(2);

                Assert.Equal(DanteResult.AUD_SUCCESS, open.Result);
                Assert.True(device.IsOpen);
                Assert.Equal(new List<DeviceState> { DeviceState.Resolving }, device.States);
                Assert.False(device.CanCommunicate);

                DanteNetwork.AddDevice("Routed-Stagebox");
                try
                {
                    runtime.Step(4);
                    Assert.Equal(new List<DeviceState> { DeviceState.Resolving, DeviceState.Resolved, DeviceState.Querying, DeviceState.Active }, device.States);
                    Assert.True(device.CanCommunicate);
                    Assert.Equal("Routed-Stagebox", device.Names.Name);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Routed-Stagebox");
                }

                runtime.Step(1);
                Assert.Equal(DeviceState.Resolving, device.State);
                Assert.False(device.CanCommunicate);
            }
        }
    }

    [Collection("Console")]
    public class ConMonClientConnectionTests
    {
        private sealed class TestClient : Client
        {
            static TestClient() { SetTrace(new TraceSource("ConMonClient")); }

            public TestClient(ClientConfig config, DapiEnvironment environment) : base(config, environment) { }

            public List<ClientState> States { get; } = new List<ClientState>();

            public override string Name { get { return "Console"; } }

            protected override void HandleStateChanged(ClientState oldState) { States.Add(State); base.HandleStateChanged(oldState); }
        }

        [Fact]
        public void ClientConnectsThenDisconnects()
        {
            using (var environment = new DapiEnvironment())
            using (var config = new ClientConfig("Console"))
            {
                config.SetMeteringChannelEnabled(true);
                using (var client = new TestClient(config, environment))
                {
                    var runtime = new SteppedRuntime(environment);

                    Assert.Equal(DanteResult.AUD_SUCCESS, client.AutoConnect());
                    runtime.Step(3);
                    Assert.Equal(new List<ClientState> { ClientState.Connecting, ClientState.Connected }, client.States);
                    Assert.True(client.MeteringChannelIsActive);

                    Assert.Equal(DanteResult.AUD_SUCCESS, client.Disconnect());
                    Assert.Equal(ClientState.Disconnected, client.State);
                    Assert.False(client.MeteringChannelIsActive);
                }
            }
        }
    }

    [Collection("Console")]
    public class DomainDiscoveryTests
    {
        private sealed class TestDomainHandler : DomainHandler
        {
            static TestDomainHandler() { SetTrace(new TraceSource("DomainHandler")); }

            public TestDomainHandler(DapiEnvironment environment) : base(environment) { }

            public List<DomainHandlerState> States { get; } = new List<DomainHandlerState>();

            public void Start(DomainHandlerRequest request) { StartDiscovery(request); }
            public void Stop(DomainHandlerRequest request) { StopDiscovery(request); }

            protected override void HandleStateChanged(DomainHandlerState oldState, DomainHandlerState newState) { States.Add(newState); }
        }

        [Fact]
        public void DiscoveryFindsNoDomainManagerAndStops()
        {
            using (var environment = new DapiEnvironment())
            using (var handler = new TestDomainHandler(environment))
            {
                var runtime = new SteppedRuntime(environment);
                var start = new DomainHandlerRequest();
                var stop = new DomainHandlerRequest();

                handler.Start(start);
                runtime.Step(2);
                Assert.Equal(DanteResult.AUD_SUCCESS, start.Result);
                Assert.Equal(new List<DomainHandlerState> { DomainHandlerState.Discovering }, handler.States);

                handler.Stop(stop);
                runtime.Step(1);
                Assert.Equal(DanteResult.AUD_SUCCESS, stop.Result);
                Assert.Equal(new List<DomainHandlerState> { DomainHandlerState.Discovering, DomainHandlerState.Disabled }, handler.States);
            }
        }
    }
}
