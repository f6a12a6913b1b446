using System;
using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The front panel's connection to its local server (ClientToServerConnectivity, which its connectivity functions
    /// command): disconnecting chooses no machine for the audio server, so its clients disconnect, and clears the surface
    /// id; connecting lets the audio server be found on any machine again, under this program's network index.
    /// </summary>
    public class ClientToServerConnectivityTests
    {
        [Fact]
        public void DisconnectChoosesNoMachineAndConnectFreesTheAudioServerAgain()
        {
            var manager = NetworkConnectionManager.Instance;
            var before = manager.GetSurfaceId();
            var audioServer = ConnectionUtilities.MyAudioServerType();
            var disconnected = new List<NetworkComponentType>();
            var changed = new List<NetworkComponentType>();
            EventHandler<DisconnectFromComponentEventArgs> onDisconnect = (sender, e) => disconnected.Add(e.Component);
            EventHandler<ComponentEndpointChangedEventArgs> onChanged = (sender, e) => changed.Add(e.Component);
            manager.DisconnectFromComponent += onDisconnect;
            manager.ComponentEndpointChanged += onChanged;
            try
            {
                var connectivity = new ClientToServerConnectivity();
                manager.SetConnectivityMode(ConnectivityMode.MainSurface);

                connectivity.DoServerConnectionCommand(ServerConnectivityCommand.Disconnect);
                Assert.Equal(audioServer, Assert.Single(disconnected));
                Assert.Null(manager.GetSurfaceId());
                Assert.Null(manager.GetEndpointForComponentAndService(audioServer, "Assigner", null));

                connectivity.DoServerConnectionCommand(ServerConnectivityCommand.ConnectToLocal);
                manager.SetConnectivityMode(ConnectivityMode.MainSurface);
                Assert.Equal(audioServer, Assert.Single(changed));
                Assert.Equal(NetworkGroupManager.Instance.GetNetworkIndex(), manager.GetSurfaceId().Value.ConnectionIndex);
            }
            finally
            {
                manager.DisconnectFromComponent -= onDisconnect;
                manager.ComponentEndpointChanged -= onChanged;
                manager.ClearMachineIpAddressForComponentType(audioServer);
                manager.ClearSurfaceId();
                if (before.HasValue)
                {
                    manager.SetConnectivityMode(before.Value.ConnectivityMode);
                    manager.SetConnectionIndex(before.Value.ConnectionIndex);
                }
            }
        }
    }
}
