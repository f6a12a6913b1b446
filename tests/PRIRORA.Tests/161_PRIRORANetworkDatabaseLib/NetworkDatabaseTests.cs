using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Tests.NetworkServiceManager;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.NetworkDatabase
{
    /// <summary>
    /// The network database of the test process, made discoverable once (it can only be once)
    /// with its information service on the loopback address.
    /// </summary>
    internal static class DiscoverableNetworkDatabase
    {
        private static readonly Lazy<ManagedService> s_informationService = new Lazy<ManagedService>(() =>
        {
            LoopbackHostProvider.Install();
            NetworkDatabaseLib.NetworkDatabase.Instance.MakeDiscoverable();
            return NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList()
                .Single(service => service.ServiceTypeName == typeof(IInformationService).ToString() && service.ProvidesTcpIpEndpoint() && service.ServiceAvailable);
        });

        /// <summary>
        /// The database's information service's address now: it moves when a test changes the host's address.
        /// </summary>
        public static Uri InformationEndpoint => new Uri(s_informationService.Value.BaseAddresses.Single());

        /// <summary>
        /// Has the database learn this machine's components from its own information endpoint.
        /// </summary>
        public static bool KnowsThisMachine()
        {
            var database = NetworkDatabaseLib.NetworkDatabase.Instance;
            return Learns(() => database.DoWeKnowAboutMachineAndComponent("127.0.0.1", database.ComponentType.ToString()));
        }

        /// <summary>
        /// Waits until the database has learnt what the condition asks, injecting this machine's information endpoint
        /// (and the peers' given) again on every look: an injected endpoint that fails drops every injected endpoint of
        /// its host, as after a test has moved the host's services.
        /// </summary>
        public static bool Learns(Func<bool> condition, params Uri[] peers)
        {
            var database = NetworkDatabaseLib.NetworkDatabase.Instance;
            return WaitFor(() =>
            {
                foreach (var endpoint in peers.Concat(new[] { InformationEndpoint }))
                {
                    database.InjectIInformationEndpoint(endpoint.ToString(), "test");
                }

                return condition();
            }, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Waits until the condition holds, for at most the time given.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > timeout)
                {
                    return false;
                }

                Thread.Sleep(200);
            }

            return true;
        }
    }

    [Collection("HostNetwork")]
    public class InformationServiceTests
    {
        [Fact]
        public void AComponentTellsWhoAndWhereItIsOverTcp()
        {
            LoopbackHostProvider.Install();
            var service = new SingletonManagedService<IInformationService>(new InformationService(), new Binding[] { DefaultBindings.MakeDefaultTcpBinding() }, null);
            service.OpenService();
            var address = new Uri(service.BaseAddresses.Single());
            var client = new SimplexManagedClient<IInformationService>(address, false, DefaultBindings.MakeDefaultTcpBinding());
            try
            {
                Assert.True(client.ConnectedOk);
                lock (client.ClientLock)
                {
                    Assert.Equal(InformationService.CurrentVersion, client.Client.InformationVersion());
                    Assert.Equal("127.0.0.1", client.Client.IpAddress());
                    Assert.Equal(Environment.MachineName, client.Client.MachineName());
                    var offered = client.Client.AvailableServices().Single(info => info.ServiceTypeName == typeof(IInformationService).ToString()
                                                                                   && info.BaseAddresses.Contains(address.ToString()));
                    Assert.Equal(address, offered.GetUri(Uri.UriSchemeNetTcp));
                }
            }
            finally
            {
                client.Close();
                service.CloseService();
            }
        }
    }

    [Collection("HostNetwork")]
    public class NetworkDatabaseDiscoveryTests
    {
        [Fact]
        public void APeerThatTellsUsAboutItselfIsLearntWithItsServices()
        {
            var endpoint = DiscoverableNetworkDatabase.InformationEndpoint;
            var database = NetworkDatabaseLib.NetworkDatabase.Instance;
            var component = database.ComponentType.ToString();

            var peer = new SimplexManagedClient<IInformationService>(endpoint, false, DefaultBindings.MakeDefaultTcpBinding());
            try
            {
                lock (peer.ClientLock)
                {
                    Assert.True(peer.Client.LearnAboutUs(endpoint.ToString(), "test peer"));
                }

                // The peer is learnt on the database's own thread: wait for its endpoint, not only its machine.
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() => database.DoWeKnowAboutMachineAndComponent("127.0.0.1", component)
                    && database.GetAllEndpointsOfTypeAndSchemeForComponent(typeof(IInformationService).ToString(), Uri.UriSchemeNetTcp, database.ComponentType).Contains(endpoint), TimeSpan.FromSeconds(40)));
                Assert.Equal(Environment.MachineName, database.GetMachineName("127.0.0.1"));
                Assert.True(database.EndpointIsOnline(typeof(IInformationService).ToString(), endpoint.AbsoluteUri));
            }
            finally
            {
                peer.Close();
            }
        }

        [Fact]
        public void TheDatabaseCanOnlyBeMadeDiscoverableOnce()
        {
            Assert.NotNull(DiscoverableNetworkDatabase.InformationEndpoint);

            Assert.Throws<InvalidOperationException>(() => NetworkDatabaseLib.NetworkDatabase.Instance.MakeDiscoverable());
        }

        [Fact]
        public void AnUnknownMachineHasItsAddressForName()
        {
            Assert.Equal("192.0.2.99", NetworkDatabaseLib.NetworkDatabase.Instance.GetMachineName("192.0.2.99"));
            Assert.False(NetworkDatabaseLib.NetworkDatabase.Instance.DoWeKnowAboutMachineAndComponent("192.0.2.99", "LiveAudioServer"));
        }
    }

    [Collection("HostNetwork")]
    public class ManagedClientTests
    {
        [Fact]
        public void AClientOfAnEndpointWhereNothingListensIsNotConnected()
        {
            var address = new Uri($"net.tcp://127.0.0.1:{PRIRORA.Tests.NetworkUtilsPlatform.KeepAliveServiceTests.FreePort()}/");

            var client = new SimplexManagedClient<IInformationService>(address, false, DefaultBindings.MakeDefaultTcpBinding());

            Assert.False(client.ConnectedOk);
        }

        [Fact]
        public void AKeptAliveClientNoticesWhenItsServiceGoes()
        {
            var service = new SingletonManagedService<IInformationService>(new InformationService(), new Binding[] { DefaultBindings.MakeDefaultTcpBinding() }, null);
            service.OpenService();
            var client = new SimplexManagedClient<IInformationService>(new Uri(service.BaseAddresses.Single()), true, DefaultBindings.MakeDefaultTcpBinding());
            var gone = new ManualResetEventSlim();
            client.HasFaultedOrClosed += (sender, e) => gone.Set();
            Assert.True(client.ConnectedOk);

            service.CloseService();

            Assert.True(gone.Wait(TimeSpan.FromSeconds(20)));
            Assert.False(client.ConnectedOk);
        }

        [Fact]
        public void AClientNeedsABindingForTheSchemeOfItsAddress()
        {
            Assert.Throws<ArgumentException>(() => new SimplexManagedClient<IInformationService>(new Uri("net.tcp://127.0.0.1:1/"), false, DefaultBindings.MakeDefaultNetPipeBinding()));
        }
    }

    public class NetworkComponentTypeHelperTests
    {
        [Fact]
        public void LiveAndBroadcastVariantsMapToOneComponentType()
        {
            Assert.Equal(ComponentType.AudioServer, NetworkComponentType.LiveAudioServer.ToComponentType());
            Assert.Equal(ComponentType.AudioServer, NetworkComponentType.BroadcastAudioServer.ToComponentType());
            Assert.Equal(ComponentType.MeterBridgeScreen3, NetworkComponentType.BroadcastMeterBridge3.ToComponentType());
            Assert.Equal(ComponentType.UnSet, NetworkComponentType.HelpBrowser.ToComponentType());
        }

        [Fact]
        public void TheShortNameKeepsCapitalsAndDigits()
        {
            Assert.Equal("BMB3", NetworkComponentType.BroadcastMeterBridge3.ShortEnumName());
        }

        [Fact]
        public void OnlyStartSequencedComponentsHaveASequencerId()
        {
            Assert.Equal("TempestBroadcast.BroadcastAudioServer", NetworkComponentType.BroadcastAudioServer.GetSystemStartSequencerId());
            Assert.False(NetworkComponentTypeHelper.CheckSystemStartSequencerIdExists(NetworkComponentType.LiveAudioServer));
            Assert.StartsWith("No valid SSS ID", NetworkComponentType.LiveAudioServer.GetSystemStartSequencerId());
        }
    }
}
