using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.RalneRenPlatform;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// Which discovered servers the front panel lists, and the status a server of another connectivity protocol gets.
    /// </summary>
    public class ServerDisplayFilterTests
    {
        private static ServerConnectionData Server(string name)
        {
            return new ServerConnectionData { EndPointIpAddress = "10.79.0.1", EndpointUserName = name, ConnectionProtocolMajorVer = Connectivity.ConnectivityMajorVersion };
        }

        [Fact]
        public void ANamedRemoteServerIsListedAndAHiddenLocalOrNamelessOneIsNot()
        {
            _ = ConsoleModelViewer.Made;

            Assert.True(ServerDisplayFilter.IsValidRemoteServerForDisplay(Server("Stage")));
            Assert.False(ServerDisplayFilter.IsValidRemoteServerForDisplay(Server(" ")));
            var local = Server("Stage");
            local.IsLocal = true;
            Assert.False(ServerDisplayFilter.IsValidRemoteServerForDisplay(local));
            var hidden = Server("Stage");
            hidden.HideFromUser = true;
            Assert.False(ServerDisplayFilter.IsValidRemoteServerForDisplay(hidden));
            // A hidden server stays listed while it is connected.
            hidden.ServerStatus = ServerConnectionStatus.ConnectedSuccessfully;
            Assert.True(ServerDisplayFilter.IsValidRemoteServerForDisplay(hidden));
        }

        [Fact]
        public void AServerOfAnotherProtocolIsMarkedIncompatibleUnlessItIsConnected()
        {
            var server = Server("Stage");
            server.ConnectionProtocolMajorVer = 3;
            ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(server, NetworkComponentType.LiveAudioServer);
            Assert.Equal(ServerConnectionStatus.IncompatibleVersions, server.ServerStatus);

            server.ServerStatus = ServerConnectionStatus.ConnectedSuccessfully;
            ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(server, NetworkComponentType.LiveAudioServer);
            Assert.Equal(ServerConnectionStatus.ConnectedSuccessfully, server.ServerStatus);
        }
    }
}
