using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Tests.NetworkServiceManager;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MeterDataServices
{
    [Collection("HostNetwork")]
    public class MeterDataServiceClientTests
    {
        /// <summary>
        /// The meter service at the other end of a client's connection: it records each endpoint
        /// subscribed and unsubscribed.
        /// </summary>
        private sealed class RecordingService : IRawMeterDataService, IMeterDataDistributorService, IAccessesService<IRawMeterDataService>, IAccessesService<IMeterDataDistributorService>
        {
            public readonly List<string> Calls = new List<string>();

            public void SubscribeForMeterData(string endpoint) => Calls.Add("subscribe " + endpoint);
            public void UnsubscribeForMeterData(string endpoint) => Calls.Add("unsubscribe " + endpoint);
            public int RawMeterDataServiceVersion() => 1;
            public int MeterDataDistributorServiceVersion() => 1;
            public int KeepAliveVersion() => 1;
            public string KeepAlive(string message) => message;
            public void OneWayKeepAlive(string message) { }

            public bool AccessService(Action<IRawMeterDataService> action) { action(this); return true; }
            public TResult AccessService<TResult>(Func<IRawMeterDataService, TResult> func) => func(this);
            public bool AccessService(Action<IMeterDataDistributorService> action) { action(this); return true; }
            TResult IAccessesService<IMeterDataDistributorService>.AccessService<TResult>(Func<IMeterDataDistributorService, TResult> func) => func(this);
        }

        /// <summary>The raw meter data client with its connection's events and its renewal timer driven by the test.</summary>
        private sealed class RawClient : RawMeterDataServiceClient
        {
            public RawClient(RecordingService service) { ServiceAccessor = service; }
            public string Endpoint;
            protected override string BuildMeterDataSubscriptionEndpoint() => Endpoint ?? base.BuildMeterDataSubscriptionEndpoint();
            public void ConnectionChanged(bool connected) => HandleConnectionStateChanged(new ConnectionStateChangedEventArgs(connected, false));
            public void RenewalDue() => RenewSubscription();
            public void Disconnecting() => UnsubscribeForMeterData();
        }

        private sealed class DistributorClient : MeterDataDistributorServiceClient
        {
            public DistributorClient(RecordingService service) { ServiceAccessor = service; }
            public void ConnectionChanged(bool connected) => HandleConnectionStateChanged(new ConnectionStateChangedEventArgs(connected, false));
            public void Disconnecting() => UnsubscribeForMeterData();
        }

        private static string MeterPortOfThisComponent =>
            MeterDestinations.GetMeterDestUdpPort(NetworkComponentTypeHelper.ToComponentType(NetworkDatabaseLib.NetworkDatabase.Instance.ComponentType)).ToString();

        [Fact]
        public void TheDistributorClientSubscribesItsComponentsLoopbackEndpointOnConnectAndDropsItOnDisconnect()
        {
            var service = new RecordingService();
            var client = new DistributorClient(service);
            var endpoint = "127.0.0.1:" + MeterPortOfThisComponent;

            client.ConnectionChanged(true);
            client.Disconnecting();

            Assert.Equal(new[] { "subscribe " + endpoint, "unsubscribe " + endpoint }, service.Calls);
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try { client.Show(""); }
            finally { Console.SetOut(console); }
            Assert.Contains("Last Subscription Call: UNSUBSCRIBE_METER_DATA", shown.ToString());
            Assert.Contains("Last Subscribe Success: True", shown.ToString());
        }

        [Fact]
        public void ANetworkClientRenewsTheEndpointItSubscribedAndNothingOnceUnsubscribed()
        {
            var mainIpAddress = Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() ?? LoopbackHostProvider.Install().IpAddress;
            var service = new RecordingService();
            var client = new RawClient(service);
            var hostChanges = 0;
            client.ServiceHostIpChanged += (sender, e) => hostChanges++;
            var endpoint = mainIpAddress + ":" + MeterPortOfThisComponent;

            client.ConnectionChanged(true);
            client.RenewalDue();
            client.Disconnecting();
            client.RenewalDue();
            client.Disconnecting();
            client.ConnectionChanged(false);

            Assert.Equal(new[] { "subscribe " + endpoint, "subscribe " + endpoint, "unsubscribe " + endpoint }, service.Calls);
            Assert.Equal(2, hostChanges);
        }

        [Fact]
        public void ANetworkClientWhoseEndpointChangedKeepsRenewingTheNewEndpoint()
        {
            var service = new RecordingService();
            var client = new RawClient(service) { Endpoint = "10.0.0.1:50010" };

            client.ConnectionChanged(true);
            // Connected again on another address, with no disconnect in between.
            client.Endpoint = "10.0.0.2:50010";
            client.ConnectionChanged(true);
            client.RenewalDue();

            Assert.Equal(new[] { "subscribe 10.0.0.1:50010", "unsubscribe 10.0.0.1:50010", "subscribe 10.0.0.2:50010", "subscribe 10.0.0.2:50010" }, service.Calls);
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try { client.Show(""); }
            finally { Console.SetOut(console); }
            Assert.Contains("Connect Timer Running (subscribed): True", shown.ToString());
        }
    }
}
