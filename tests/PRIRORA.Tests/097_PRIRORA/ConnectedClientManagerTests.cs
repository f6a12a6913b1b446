using System;
using System.Threading;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.NetworkConnectedClientManager
{
    [Collection("HostNetwork")]
    public class ConnectedManagedClientTests
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(90);

        [Fact]
        public void AClientFindsItsComponentsServiceThroughTheDatabaseAndUsesIt()
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var client = NewInformationClient(out var connected, out var disconnected);
            IAccessesService<IInformationService> accessor = new ManagedClientServiceAccessor<IInformationService>(client);

            client.StartConnecting();
            Assert.True(connected.Wait(ConnectTimeout));

            Assert.Equal(DiscoverableNetworkDatabase.InformationEndpoint.AbsoluteUri, client.CurrentEndpoint);
            Assert.Equal(Environment.MachineName, accessor.AccessService(service => service.MachineName()));

            client.StopConnecting();
            Assert.True(disconnected.Wait(ConnectTimeout));
            Assert.Null(accessor.AccessService(service => service.MachineName()));
            Assert.False(accessor.AccessService(service => { service.KeepAlive("gone"); }));
        }

        [Fact]
        public void AClientFollowsTheMachineChosenForItsComponent()
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var component = NetworkDatabaseLib.NetworkDatabase.Instance.ComponentType;
            var client = NewInformationClient(out var connected, out var disconnected);
            client.StartConnecting();
            Assert.True(connected.Wait(ConnectTimeout));
            connected.Reset();
            try
            {
                NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(component);
                Assert.True(disconnected.Wait(ConnectTimeout));
                Assert.False(client.Connected());

                NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(component);
                Assert.True(connected.Wait(ConnectTimeout));
            }
            finally
            {
                NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(component);
                client.StopConnecting();
            }
        }

        private static ConnectedSimplexManagedClient<IInformationService> NewInformationClient(out ManualResetEventSlim connected, out ManualResetEventSlim disconnected)
        {
            var client = new ConnectedSimplexManagedClient<IInformationService>(NetworkDatabaseLib.NetworkDatabase.Instance.ComponentType,
                                                                                 typeof(IInformationService).ToString(), false,
                                                                                 DefaultBindings.MakeDefaultTcpBinding());
            var up = new ManualResetEventSlim();
            var down = new ManualResetEventSlim();
            client.ConnectionStateHasChanged += (sender, e) => (e.Connected ? up : down).Set();
            connected = up;
            disconnected = down;
            return client;
        }
    }

    [Collection("HostNetwork")]
    public class NetworkConnectionManagerTests
    {
        [Fact]
        public void AnAuthenticatedEndpointIsOnlyGivenOnAChosenMachine()
        {
            var service = typeof(IInformationService).ToString();

            Assert.Null(NetworkConnectionManager.Instance.GetAuthenticatedEndpointForComponentAndService(NetworkComponentType.HelpBrowser, service, null));
        }

        [Fact]
        public void ChangingTheMachineForAComponentTellsItsClients()
        {
            var component = NetworkComponentType.GroupSnoop;
            NetworkComponentType? changed = null;
            NetworkComponentType? disconnect = null;
            EventHandler<ComponentEndpointChangedEventArgs> onChanged = (sender, e) => changed = e.Component;
            EventHandler<DisconnectFromComponentEventArgs> onDisconnect = (sender, e) => disconnect = e.Component;
            var manager = NetworkConnectionManager.Instance;
            manager.ComponentEndpointChanged += onChanged;
            manager.DisconnectFromComponent += onDisconnect;
            try
            {
                manager.SetNoMachineMachineForComponentType(component);
                Assert.Equal(component, disconnect);
                Assert.Null(manager.GetEndpointForComponentAndService(component, typeof(IInformationService).ToString(), null));

                manager.SetMachineIpAddressForComponentType(component, "127.0.0.1");
                Assert.Equal(component, changed);

                changed = null;
                manager.SetMachineIpAddressForComponentType(component, "127.0.0.1");
                Assert.Null(changed);
            }
            finally
            {
                manager.ClearMachineIpAddressForComponentType(component);
                manager.ComponentEndpointChanged -= onChanged;
                manager.DisconnectFromComponent -= onDisconnect;
            }
        }
    }
}
